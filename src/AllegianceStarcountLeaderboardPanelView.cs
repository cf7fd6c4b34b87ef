/*
 * Keeps a leaderboard of allegiances ranked by star count, built from seat-of-power model entries.
 * Awake subscribes to updates from each enabled seat and adds the seats that already have an
 * owner. OnEnable queues a request for every seat in the table, whether or not it is enabled. Each
 * seat update moves the seat into its owner's entry and sets a dirty flag. Update then rebuilds
 * the sorted, ranked list at most once per frame.
 */
using System;
using System.Collections.Generic;
using GameClient.SeatsOfPower;
using GameShared;
using Turbine.Collections;
using Turbine.Logging;


public class AllegianceStarcountLeaderboardPanelView : GameClient.PanelView
{
	private ILogger log;
	/// <summary>
	/// Holds every allegiance entry ever created, including entries that no longer have seats;
	/// UpdateList skips those.
	/// </summary>
	private List<AllegianceStarcountLeaderboardEntry> entries = new List<AllegianceStarcountLeaderboardEntry>();
	private NotifyList<AllegianceStarcountLeaderboardEntry> sortedEntries = new NotifyList<AllegianceStarcountLeaderboardEntry>();
	/// <summary>
	/// SeatUpdated sets this flag, so several seat changes in one frame lead to a single rebuild in
	/// Update.
	/// </summary>
	private bool dirty;
	
	public AllegianceStarcountLeaderboardPanelView() {}
	
	private void Awake()
	{
		log = LogManager.Current.GetLogger<AllegianceStarcountLeaderboardPanelView>();
		foreach (SeatOfPowerMetadata seatMetadata in StaticDataProvider.Get<SeatOfPowerTable>().Values)
		{
			try
			{
				if (!seatMetadata.Enabled)
				{
					continue;
				}

				SeatsOfPowerModelEntry modelEntry = SeatsOfPowerModel.Current.GetOrCreateEntry(seatMetadata.DID);
				modelEntry.OnUpdated += SeatUpdated;
				// update seats to show seats already available
				if (modelEntry.OwnerIID != Guid.Empty)
				{
					SeatUpdated(modelEntry);
				}
			}
			catch (Exception e)
			{
				log.Warn("Failed to initialize request for SeatEntry {0}", e);
			}
		}
	}
	
	private void OnEnable()
	{
		foreach (SeatOfPowerMetadata seatMetadata in StaticDataProvider.Get<SeatOfPowerTable>().Values)
		{
			try
			{
				SeatsOfPowerModel.Current.AddSeatToBackOfRequestList(seatMetadata.DID);
			}
			catch (Exception e)
			{
				log.Warn("Failed to add seat entry for {0}", e);
			}
		}
	}
	
	private void SeatUpdated(SeatsOfPowerModelEntry updatedSeatEntry)
	{
		bool exists = false;
		bool added = false;
		// Adds the seat to the entry whose OwnerID matches the seat's AllegianceID and removes it
		// from the first other entry that held it. The loop stops once both have happened.
		foreach (AllegianceStarcountLeaderboardEntry entry in entries)
		{
			try
			{
				if (added && exists)
				{
					break;
				}

				if (entry.OwnerID == updatedSeatEntry.AllegianceID)
				{
					entry.AddSeat(updatedSeatEntry);
					added = true;
					continue;
				}
				if (!exists)
				{
					foreach (SeatsOfPowerModelEntry seatEntry in entry.Seats)
					{
						if (seatEntry == updatedSeatEntry)
						{
							entry.RemoveSeat(updatedSeatEntry);
							exists = true;
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				log.Warn("Failed to update seat from change {0}", e);
			}
		}
		
		// If no existing entry took the seat, an owned seat starts a new entry; an unowned seat is
		// only removed from its old entry.
		if (!added && updatedSeatEntry.OwnerIID != Guid.Empty)
		{
			entries.Add(new AllegianceStarcountLeaderboardEntry(updatedSeatEntry));
		}
		
		dirty = true;
	}
	
	private void Update()
	{
		if (dirty)
		{
			dirty = false;
			UpdateList();
		}
	}
	
	private void UpdateList()
	{
		SortedEntries.Clear();
		foreach (AllegianceStarcountLeaderboardEntry entry in entries)
		{
			if (entry.Seats.Count == 0)
			{
				continue;
			}
			
			bool added = false;
			// This is an insertion sort: higher StarCount comes first, and equal counts are placed
			// in ascending Tag order by string.Compare.
			for (int i = 0; i < SortedEntries.Count; i++)
			{
				try
				{
					if (entry.StarCount > SortedEntries[i].StarCount)
					{
						SortedEntries.Insert(i, entry);
						added = true;
						break;
					}
					if (entry.StarCount == SortedEntries[i].StarCount && string.Compare(entry.Tag, SortedEntries[i].Tag) < 0)
					{
						SortedEntries.Insert(i, entry);
						added = true;
						break;
					}
				}
				catch (Exception e)
				{
					log.Warn("Failed to update sorted list {0}", e);
				}
			}
			
			if (!added)
			{
				SortedEntries.Add(entry);
			}
		}
		
		// Entries with the same count share a position, and the next distinct count skips ahead.
		// For example, counts 9, 9 and 4 get positions 1, 1 and 3.
		int starPos = 0;
		float starCount = 0;
		for (int i = 0; i < SortedEntries.Count; i++)
		{
			if (SortedEntries[i].StarCount != starCount)
			{
				starPos = i + 1;
				starCount = SortedEntries[i].StarCount;
			}
			SortedEntries[i].Position = starPos;
		}
	}
	
	public NotifyList<AllegianceStarcountLeaderboardEntry> SortedEntries
	{
		get
		{
			return this.sortedEntries;
		}
		set
		{
			this.SetProperty<NotifyList<AllegianceStarcountLeaderboardEntry>>(ref this.sortedEntries, value, "SortedEntries");
		}
	}
}
