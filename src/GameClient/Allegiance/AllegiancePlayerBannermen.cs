/*
 * Holds a player's place in the hierarchy (their liege, the chain of lieges above them, and their
 * vassals) and turns it into slot lists for display. LiegeSlots is rebuilt as a single
 * occupied-or-empty entry. VassalSlots is a sorted view whose source holds one entry per vassal
 * followed by empty slots up to the player's slot count. Setting PlayerInfo rebuilds both lists,
 * setting Liege rebuilds the liege slot, and setting Vassals rebuilds the vassal slots. Errors in
 * the full rebuild and in each slot step are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.ComponentModel;
using GameShared;
using AllegianceServiceClient;
using Turbine.Collections;
using Turbine.Logging;

namespace GameClient.Allegiance
{
	public class AllegiancePlayerBannermen : NotificationObject
	{
		private AllegiancePlayerInfo	playerInfo;
		private AllegiancePlayer		liege;
		private NotifyList<AllegiancePlayer>	vassals;
		/// <summary>
		/// Ordered from nearest liege upward: AllegianceLeader takes the last entry as the top of
		/// the chain.
		/// </summary>
		private NotifyList<AllegiancePlayer>	liegeList;

		private NotifyListView<AllegianceSlot>			vassalSlots;
		private NotifyList<AllegianceSlot>				liegeSlots;

		private GameConstant maxBuildingLevel;
		private GameConstant maxMtxSlots;

		public AllegiancePlayerBannermen()
		{
			playerInfo = null;
			liege = null;
			UpdateAllSlots();
		}
		
		public AllegiancePlayerBannermen(AllegiancePlayerInfo player, AllegiancePlayer liege, NotifyList<AllegiancePlayer> liegeList, NotifyList<AllegiancePlayer> vassals)
		{
			this.playerInfo = player;
			this.liege = liege;
			this.liegeList = liegeList;
			this.vassals = vassals;
			UpdateAllSlots();
		}

		public AllegiancePlayerInfo PlayerInfo
		{
			get {return playerInfo;}
			set
			{
				SetProperty(ref playerInfo, value, "PlayerInfo");
				UpdateAllSlots();
			}
		}
		
		public	AllegiancePlayer Liege
		{
			get {	return liege;	}
			set
			{
				SetProperty(ref liege, value, "Liege");
				UpdateLiegeSlots();
			}
		}
	
		public	NotifyList<AllegiancePlayer>		Vassals
		{
			get
			{
				// Assigning through the setter means the first read of a null list also raises a
				// Vassals change and rebuilds the vassal slots.
				if (vassals == null)
					Vassals = new NotifyList<AllegiancePlayer>();
				return vassals;
			}
			set
			{
				SetProperty(ref vassals, value, "Vassals");
				UpdateVassalSlots();
			}
		}

		public	NotifyList<AllegiancePlayer>		LiegeList
		{
			get
			{
				// Lazily created through the setter, so a first read raises a LiegeList change.
				if (liegeList == null)
					LiegeList = new NotifyList<AllegiancePlayer>();
				return liegeList;
			}
			set
			{
				SetProperty(ref liegeList, value, "LiegeList");
			}
		}
		
		public	AllegiancePlayer					AllegianceLeader
		{
			get
			{
				// Null when there are no lieges, which AllegiancePlayer.AllegianceLeader treats as
				// inconsistent if a liege id is set.
				if (LiegeList.Count == 0)
					return null;
				return LiegeList[LiegeList.Count-1];
			}
		}

		public	bool					HasEmptyVassalSlot
		{
			// E.g. 4 slots and 3 vassals gives 1 > 0, so true; reads PlayerInfo directly, so it
			// needs PlayerInfo set.
			get { return PlayerInfo.Slots - Vassals.Count > 0; }
		}

		public	bool					HasFollowerOrLiege
		{
			get { return Vassals.Count > 0 || Liege != null; }
		}

		public	NotifyListView<AllegianceSlot>		VassalSlots
		{
			get { return vassalSlots;	}
		}


		public	NotifyList<AllegianceSlot>			LiegeSlots
		{
			get { return liegeSlots;	}
		}

		private GameConstant MaxBuildingLevel
		{
			// Looked up once and cached; a null lookup result is retried on the next read.
			get { if (maxBuildingLevel == null) { maxBuildingLevel = StaticDataProvider.Get<GameConstantTable>().Get((long) DataID.GetOrCreate("MaxBuildingLevel")); } return maxBuildingLevel; }
		}

		private GameConstant MaxMtxSlots
		{
			get { if (maxMtxSlots == null) { maxMtxSlots = StaticDataProvider.Get<GameConstantTable>().Get((long) DataID.GetOrCreate("MaxAllegianceHeight")); } return maxMtxSlots; }
		}

		private void UpdateAllSlots()
		{
			try {
				UpdateLiegeSlots();
				UpdateVassalSlots();
			} catch(Exception e) {
				LogManager.GetLogger<AllegiancePlayerBannermen>().Error("{0}", e);
			}
		}
		
		private void UpdateLiegeSlots()
		{
			if (liegeSlots == null)
			{
				liegeSlots = new NotifyList<AllegianceSlot>();
			}
			else
			{
				liegeSlots.Clear();
			}
			
			// Whether the liege slot is occupied is decided by PlayerInfo.LiegeID; the Liege
			// object is passed as it stands.
			if (PlayerInfo.LiegeID != Guid.Empty)
			{
				liegeSlots.Add(new AllegianceSlot(SlotType.LiegeOccupied, Liege));
			}
			else
			{
				liegeSlots.Add(new AllegianceSlot(SlotType.LiegeEmpty, 0));
			}
		}
		
		private void UpdateVassalSlots()
		{
			// The first call creates the view with an empty source and the model's slot comparer;
			// later calls clear and refill the same source, so the view object bound by the UI is
			// kept.
			if (vassalSlots == null)
			{
				vassalSlots = new NotifyListView<AllegianceSlot>();
				vassalSlots.Source = new NotifyList<AllegianceSlot>();
				vassalSlots.ItemComparer = AllegianceModel.Current.AllegianceSlotComparer;
			}
			else
			{
				vassalSlots.Source.Clear();
			}

			// Order matters: vassals fill indices 0 to n-1 and empty slots continue from index n.
			AddVassals();
			AddUnoccupiedSlots();
			AddLockedSlots();
		}


		private void AddVassals()
		{
			for (var i = 0; i < Vassals.Count; i++)
			{
				try
				{
				    // Reuses a slot already at this index in the view, otherwise appends a new one
				    // to the source.
				    if (i < vassalSlots.Count)
				    {
				        var aSlot = vassalSlots[i];
				        aSlot.AllegiancePlayer = Vassals[i];
				        aSlot.SlotType = SlotType.VassalOccupied;
				    }
				    else
				    {
				        vassalSlots.Source.Add(new AllegianceSlot(SlotType.VassalOccupied, Vassals[i]));
				    }
				}
				catch(Exception e)
				{
					Turbine.Logging.LogManager.GetLogger<AllegiancePlayerBannermen>().Error("{0}", e);
				}
			}
		}

		private void AddUnoccupiedSlots()
		{
			
			// No empty slots are offered once the chain above has at least max height minus one
			// lieges, e.g. a maximum of 5 and 4 lieges adds none.
			if (AllegianceModel.Current.MaxHierarchyHeight != null &&
			    LiegeList.Count >= AllegianceModel.Current.MaxHierarchyHeight.Value - 1)
			{
				return;
			}
				
			// Clamped at zero, so 5 vassals in 3 slots adds no empty slots rather than a negative
			// count.
			int unoccupied =
				Math.Max(0, PlayerInfo.Slots - Vassals.Count);
			for (var i = 0; i < unoccupied; i++)
			{
				try
				{
					var vassalIndex = Vassals.Count + i;
				    if (vassalIndex < vassalSlots.Count)
				    {
				        var aSlot = vassalSlots[vassalIndex];
				        aSlot.AllegiancePlayer = null;
				        aSlot.SlotType = SlotType.VassalEmpty;
				    }
				    else
				    {
				        vassalSlots.Source.Add(new AllegianceSlot(SlotType.VassalEmpty, null));
				    }
				}
				catch(Exception e)
				{
					Turbine.Logging.LogManager.GetLogger<AllegiancePlayerBannermen>().Error("{0}", e);
				}
			}
		}

		private void AddLockedSlots()
		{
		}
		
		private void AddSlots(IList<AllegianceSlot> list, int slots, SlotType slotType, int unlockLevel)
		{
			for (var i = 0; i < slots; i++)
			{
				try
				{
					list.Add(new AllegianceSlot(slotType, unlockLevel));
				}
				catch(Exception e)
				{
					Turbine.Logging.LogManager.GetLogger<AllegiancePlayerBannermen>().Error("{0}", e);
				}
			}
		}
	}
}
