/*
 * Turns one SeatOfPowerOwnerChanged event into a feed row: the seat's static record, the shared
 * model entry for that seat, and names and banners for the previous and new owner. The constructor
 * fills the previous side from the event metadata, or from the seat's defaults when the seat had
 * no owner. It then sets IsPeaceful and calls UpdateNewOwner, which picks the headline from
 * IsPeaceful, so this order matters. UpdateIsMyAllegiance is a separate call that reads
 * AllegianceModel when it runs. The two select commands open a player profile, or the seat info
 * panel through the seat's model entry when that side has no player.
 */
using System;
using GameClient;
using GameClient.Allegiance;
using GameClient.SeatsOfPower;
using GameClient.SeatsOfPower.FeedEvents;
using Turbine;
using Turbine.ComponentModel;
using GameShared;
using GameShared.Player;

public class SeatsOfPowerOwnerChangedEntry : NotificationObject
{
    #region Fields

    protected DateTime timestamp;

    bool isMyAllegiance;
    private string title;

    private SeatOfPowerOwnerChanged changeEvent;
    private SeatOfPowerMetadata seatData;
    private SeatsOfPowerModelEntry seatModel;

    private PlayerMetadata oldPlayer;
    private string oldName;
    private BannerDesc oldBanner;

    private PlayerMetadata newPlayer;
    private string newName;
    private Guid newOwner;
    private Guid oldOwner;
    private BannerDesc newBanner;

    private DateTime bubbleExpire = DateTime.MinValue;

    private bool isPeaceful;

    #endregion

    #region Properties

    public DateTime Timestamp
    {
        get { return timestamp; }
        set { SetProperty(ref timestamp, value); }
    }

    public bool IsMyAllegiance
    {
        get { return isMyAllegiance; }
        set { SetProperty(ref isMyAllegiance, value); }
    }

    public string Title
    {
        get { return title; }
        set { SetProperty(ref title, value); }
    }

    public SeatOfPowerOwnerChanged ChangeEvent
    {
        get { return changeEvent; }
        set { SetProperty(ref changeEvent, value); }
    }

    public SeatOfPowerMetadata SeatData
    {
        get { return seatData; }
        set { SetProperty(ref seatData, value); }
    }

    public SeatsOfPowerModelEntry SeatModel
    {
        get { return seatModel; }
        set { SetProperty(ref seatModel, value); }
    }

    public PlayerMetadata OldPlayer
    {
        get { return oldPlayer; }
        set { SetProperty(ref oldPlayer, value); }
    }

    public string OldName
    {
        get { return oldName; }
        set { SetProperty(ref oldName, value); }
    }

    public BannerDesc OldBanner
    {
        get { return oldBanner; }
        set { SetProperty(ref oldBanner, value);}
    }
    public PlayerMetadata NewPlayer
    {
        get { return newPlayer; }
        set { SetProperty(ref newPlayer, value); }
    }
    public string NewName
    {
        get { return newName; }
        set { SetProperty(ref newName, value); }
    }

    public Guid NewOwner
    {
        get { return newOwner;}
        set { SetProperty(ref newOwner, value);}
    }

    public Guid OldOwner
    {
        get { return oldOwner; }
        set { SetProperty(ref oldOwner, value); }
    }

    public BannerDesc NewBanner
    {
        get { return newBanner; }
        set { SetProperty(ref newBanner, value);}
    }

    public bool IsPeaceful
    {
        get { return isPeaceful; }
        set { SetProperty(ref isPeaceful, value); }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// The event's SeatID must be in the seat table; its DID then fetches or creates the shared
    /// SeatsOfPowerModelEntry, which the select commands use as their fallback.
    /// </summary>
    public SeatsOfPowerOwnerChangedEntry(SeatOfPowerOwnerChanged e)
    {
        ChangeEvent = e;
        Timestamp = e.Timestamp;
        OldOwner = e.PreviousOwner;
        NewOwner = e.Owner;

        SeatData = StaticDataProvider.Get<SeatOfPowerTable>().Get(e.SeatID);

        SeatModel = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>().GetOrCreateEntry(SeatData.DID);

        // A non-empty previous owner is looked up in the event metadata. UpdateBanner writes the
        // field through ref, bypassing SetProperty, so the change is announced by hand.
        if (Guid.Empty != e.PreviousOwner)
        {
            OldPlayer = e.MetaData.Owners[e.PreviousOwner];
            OldName = OldPlayer.Player.Name;
            UpdateBanner(ref oldBanner, OldPlayer);
            RaisePropertyChanged("OldBanner");
        }
        else
        {
            OldPlayer = null;
            OldName = GameClient.LocalizationService.Current.Get(SeatData.OwnerName);
            OldBanner = StaticDataProvider.Get<BannerHouseTable>().Get(SeatData.Banner).BannerDesc;
        }

        // Must come before UpdateNewOwner, which reads IsPeaceful to choose between the
        // transferred and conquered titles.
        IsPeaceful = !e.Combat;

        UpdateNewOwner(e);

        BubbleExpire = e.BubbleExpires;
    }

    #endregion

    #region Commands

    private ICommand selectOldCommand;
    public ICommand SelectOldCommand
    {
        get
        {
            if (selectOldCommand == null)
                selectOldCommand = new RelayCommand(arg => SelectOld());

            return selectOldCommand;
        }
    }

    private ICommand selectNewCommand;
    public ICommand SelectNewCommand
    {
        get
        {
            if (selectNewCommand == null)
                selectNewCommand = new RelayCommand(arg => SelectNew());

            return selectNewCommand;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Plain setter: unlike the other properties, a change here raises no notification.
    /// </summary>
    public DateTime BubbleExpire
    {
        get { return bubbleExpire; }
        set { bubbleExpire = value; }
    }

    /// <summary>
    /// Example: a non-empty Owner with Combat false gives the transferred title, and with Combat
    /// true the conquered one. An empty Owner gives the relinquished title plus the seat's default
    /// name and banner. A non-empty Owner and its Allegiance are also copied into ChangeEvent,
    /// which SelectNew reads.
    /// </summary>
    public void UpdateNewOwner(SeatOfPowerOwnerChanged e)
    {
        if (Guid.Empty != e.Owner)
        {
            NewPlayer = e.MetaData.Owners[e.Owner];
            ChangeEvent.Owner = e.Owner;
            ChangeEvent.Allegiance = e.Allegiance;
            // Needs the same manual notification as the old banner, since the field is written
            // through ref.
            UpdateBanner(ref newBanner, NewPlayer);
            RaisePropertyChanged("NewBanner");
            NewName = NewPlayer.Player.Name;

            if (IsPeaceful == true)
            {
                Title = String.Format(LocalizationService.Current.Get("SOP_TRANSFERRED"), LocalizationService.Current.Get(SeatData.FriendlyName));
            }
            else
            {
                Title = String.Format(LocalizationService.Current.Get("SOP_CONQUERED"), LocalizationService.Current.Get(SeatData.FriendlyName));
            }
        }
        else
        {
            NewPlayer = null;
            Title = String.Format(LocalizationService.Current.Get("SOP_RELINQUISHED"), LocalizationService.Current.Get(SeatData.FriendlyName));
            NewName = LocalizationService.Current.Get(SeatData.OwnerName);
            NewBanner = StaticDataProvider.Get<BannerHouseTable>().Get(SeatData.Banner).BannerDesc;
        }
    }

    /// <summary>
    /// Allegiances are matched by leader id: the row is ours if either the old or the new owner's
    /// allegiance leader is our allegiance leader. A side with no player or no leader id never
    /// matches.
    /// </summary>
    public void UpdateIsMyAllegiance()
    {
        var allegianceID = AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID;

        if (OldPlayer != null && OldPlayer.Allegiance.LeaderID.HasValue && allegianceID == OldPlayer.Allegiance.LeaderID.GetValueOrDefault())
        {
            IsMyAllegiance = true;
            return;
        }

        if (NewPlayer != null && NewPlayer.Allegiance.LeaderID.HasValue && allegianceID == NewPlayer.Allegiance.LeaderID.GetValueOrDefault())
        {
            IsMyAllegiance = true;
            return;
        }

        IsMyAllegiance = false;
    }

    /// <summary>
    /// Raises a change for Timestamp without altering its value, so bindings read it again.
    /// </summary>
    public void PokeTimestamp()
    {
        RaisePropertyChanged("Timestamp");
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// A null or empty allegiance banner string falls back to the default player banner.
    /// </summary>
    private void UpdateBanner(ref BannerDesc bannerDesc, PlayerMetadata metaData)
    {
        if (String.IsNullOrEmpty(metaData.Allegiance.Banner))
        {
            bannerDesc = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
        }
        else
        {
            bannerDesc = new BannerDesc(metaData.Allegiance.Banner);
        }
    }

    /// <summary>
    /// With no previous player the seat was unowned before, so the seat info panel opens instead of
    /// a profile.
    /// </summary>
    private void SelectOld()
    {
        if (OldPlayer == null)
        {
            SeatModel.OpenSoPDetailPanelCommand.Execute(null);
            return;
        }

        ServiceProvider.Current.GetRequiredService<PlayerModel>().SelectPlayerDeferred(ChangeEvent.PreviousOwner);
        PanelOptions profileOption = new PanelOptions();
        profileOption.panelType = PanelType.PlayerProfile;
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(profileOption);
    }

    /// <summary>
    /// Reads ChangeEvent.Owner, which UpdateNewOwner copies from the event whenever a new owner is
    /// present.
    /// </summary>
    private void SelectNew()
    {
        if (NewPlayer == null)
        {
            SeatModel.OpenSoPDetailPanelCommand.Execute(null);
            return;
        }

        ServiceProvider.Current.GetRequiredService<PlayerModel>().SelectPlayerDeferred(ChangeEvent.Owner);
        PanelOptions profileOption = new PanelOptions();
        profileOption.panelType = PanelType.PlayerProfile;
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(profileOption);
    }
    #endregion
}
