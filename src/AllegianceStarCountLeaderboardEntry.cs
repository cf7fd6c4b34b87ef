/*
 * Represents one allegiance's row on a star-count leaderboard. It starts from a single seat entry
 * and grows or shrinks through AddSeat and RemoveSeat. Each change to the seat list recomputes
 * StarCount as the sum of the seats' StarCountActual values. It also refreshes OwnsKingsLanding by
 * checking whether the shared entry for kingsLandingDID is in the list. Properties report changes
 * through SetProperty so bound views update, and SelectAllegianceCommand selects the owner's
 * allegiance and pushes its profile panel.
 */
using Turbine;
using System;
using System.Collections.Generic;
using Turbine.ComponentModel;
using Turbine.Bindings;
using GameClient;
using GameClient.Allegiance;
using GameClient.SeatsOfPower;
using GameShared;
using UnityEngine;

public class AllegianceStarcountLeaderboardEntry : NotificationObject
{
	string tag;
	string ownerName;
	BannerDesc banner;
	Guid ownerID;
	float starCount;
	int position;
	SeatsOfPowerModelEntry kingsLandingEntry;
	bool ownsKingsLanding;

	List<SeatsOfPowerModelEntry> seats = new List<SeatsOfPowerModelEntry>();
	ICommand selectAllegianceCommand;

    public AllegianceStarcountLeaderboardEntry(SeatsOfPowerModelEntry seatEntry)
    {
        OwnerID = seatEntry.AllegianceID;
        Tag = seatEntry.OwnerMetadata.Allegiance.Tag;
        Banner = seatEntry.AllegianceBanner;

        // This must be assigned before AddSeat runs, because AddSeat sets OwnsKingsLanding by
        // checking the seat list against this entry.
        KingsLandingEntry = SeatsOfPowerModel.Current.GetOrCreateEntry(SeatsOfPowerModel.kingsLandingDID);

        AddSeat(seatEntry);
    }

	public string Tag
	{
		get
		{
			return tag;
		}

		set
		{
			SetProperty(ref tag, value, "Tag");
		}
	}

	public string OwnerName
	{
		get
		{
			return ownerName;
		}

		set
		{
			SetProperty(ref ownerName, value, "OwnerName");
		}
	}

    public BannerDesc Banner
	{
		get
		{
			return banner;
		}

		set
		{
			SetProperty(ref banner, value, "Banner");
		}
	}

	public Guid OwnerID
	{
		get
		{
			return ownerID;
		}

		set
		{
			SetProperty(ref ownerID, value, "OwnerID");
		}
	}

	public float StarCount
	{
		get
		{
			return starCount;
		}

		set
		{
			SetProperty(ref starCount, value, "StarCount");
		}
	}

	public int Position
	{
		get
		{
			return position;
		}

		set
		{
			SetProperty(ref position, value, "Position");
		}
	}

    public SeatsOfPowerModelEntry KingsLandingEntry
	{
		get
		{
			return kingsLandingEntry;
		}

		set
		{
			SetProperty(ref kingsLandingEntry, value, "KingsLandingEntry");
		}
	}

	public bool OwnsKingsLanding
	{
		get
		{
			return ownsKingsLanding;
		}

		set
		{
			SetProperty(ref ownsKingsLanding, value, "OwnsKingsLanding");
		}
	}

    public List<SeatsOfPowerModelEntry> Seats
	{
		get
		{
			return seats;
		}

		set
		{
			SetProperty(ref seats, value, "Seats");
		}
	}

    public void AddSeat (SeatsOfPowerModelEntry seat)
    {
        // Duplicate seats are ignored, so each seat's stars are counted once.
        if (!Seats.Contains (seat))
        {
            Seats.Add (seat);
            CalculateStarCount ();
            OwnsKingsLanding = Seats.Contains(KingsLandingEntry);
        }
    }

    public void RemoveSeat (SeatsOfPowerModelEntry seat)
    {
        // Removing a seat that is not in the list still reruns both updates, which leave the
        // values as they were.
        Seats.Remove (seat);
        OwnsKingsLanding = Seats.Contains(KingsLandingEntry);
        CalculateStarCount ();
    }

    private void CalculateStarCount()
    {
        // Sums every held seat's StarCountActual: seats worth 1.5 and 2 give 3.5, and an empty
        // list gives 0.
        float starCount = 0;

        foreach (var seat in Seats)
        {
            starCount += seat.SoPStaticData.StarCountActual;
        }

        StarCount = starCount;
    }

	public ICommand SelectAllegianceCommand
	{
		get
		{
			// The command is created on first read and reused afterward, so every binding gets the
			// same instance.
			if (selectAllegianceCommand == null)
			{
				selectAllegianceCommand = new RelayCommand(arg => SelectAllegiance());
			}

			return selectAllegianceCommand;
		}
	}

	void SelectAllegiance()
	{
        // Selects the allegiance by OwnerID, then queues the profile panel, whose OnEnable
        // requests seats for AllegianceModel.Current.SelectedAllegiance.
        AllegianceModel.Current.SelectAllegianceDeferred(OwnerID, false);
        var options = new PanelOptions();
		options.panelType = PanelType.AllegianceProfilePanel;
		ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(options);
	}
}
