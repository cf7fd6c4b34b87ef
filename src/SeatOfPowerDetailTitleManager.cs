/*
 * Holds the bindable view data for one title on a seat of power: its display name, its owner, the
 * owner's banner, and the title and seat buff rows. Assigning TitleDID, which the constructor
 * does, runs UpdateTitleData. That loads the title and seat metadata, registers the seat in the
 * model's watch collection, gets or creates the seat and title model entries, subscribes to the
 * seat entry's updates and moves the seat to the front of the model's request list.
 * UpdateTitleInfo then fills the display fields, and it runs again on each seat entry update until
 * Dispose unsubscribes. Two commands open the seat's detail panel or the owner's profile.
 */
using System;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Logging;

/// <summary>
/// The class that stores all of the information about a single Title on a seat.
/// This info is stored in the SeatOfPowerInfoPanelView, SeatDetailInfoPanel, and base prefab.
/// </summary>
public class SeatOfPowerDetailTitleManager : NotificationObject, IDisposable
{
    /// <summary>
    /// Constructor for an instance of SeatOfPowerDetailTitleManager
    /// </summary>
    /// <param name="titleDID">Title data ID</param>
    public SeatOfPowerDetailTitleManager(DataID titleDID)
    {
        // Setting the property rather than the field is what triggers the full load in
        // UpdateTitleData, so construction needs the static data and the seats model to be
        // available.
        TitleDID = titleDID;
    }

    /// <summary>
    /// UpdateNPCOwnerName uses this as the owner name when a bubble allegiance is active or there
    /// is no seat data.
    /// </summary>
    const string NO_OWNER = "None";

    private ILogger Logger
    {
        get { return LogManager.GetLogger<SeatOfPowerDetailTitleManager>(); }
    }

    Guid ownerGuid = Guid.Empty;
    public Guid OwnerGuid
    {
        get { return this.ownerGuid; }
        set { this.SetProperty(ref this.ownerGuid, value); }
    }

    /// <summary>
    /// Registers OwnerGuid as a public instance property that bindings can target by name.
    /// </summary>
    public static readonly IBindingTarget OwnerGuidProperty = PropertyBindingTarget.Register<SeatOfPowerDetailTitleManager>("OwnerGuid", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

    /// <summary>
    /// This is the variable holding the title that will be displayed in the DescriptionText field.
    /// This gets the title info from the selected SoP.
    /// </summary>
    string friendlyTitle;

    public string FriendlyTitle
    {
        get { return this.friendlyTitle; }
        set { this.SetProperty(ref this.friendlyTitle, value); }
    }

    string ownerName;
    public string OwnerName
    {
        get { return this.ownerName; }
        set { this.SetProperty(ref this.ownerName, value); }
    }

    private GameShared.SeatOfPowerMetadata sopData;
    public GameShared.SeatOfPowerMetadata SoPData
    {
        get
        {
            return this.sopData;
        }
        // The previous seat's DID is removed from the watch collection before the new one is
        // added, so reassigning the seat moves the registration instead of adding a second one; a
        // null value on either side skips that step.
        private set
        {
            if (this.SoPData != null)
            {
                GameClient.SeatsOfPower.SeatsOfPowerModel.Current.seatsWatching.Remove(this.SoPData.DID);
            }
            this.SetProperty(ref this.sopData, value);
            if (this.SoPData != null)
            {
                GameClient.SeatsOfPower.SeatsOfPowerModel.Current.seatsWatching.Add(this.SoPData.DID);
            }
        }
    }

    /// <summary>
    /// This is the seat-level model entry for SoPData. It supplies the seat owner and the bubble
    /// state, and it raises OnUpdated, which this object subscribes to.
    /// </summary>
    private GameClient.SeatsOfPower.SeatsOfPowerModelEntry modelEntry;

    GameClient.SeatsOfPower.SeatsOfPowerTitleModelEntry titleEntry;
    public GameClient.SeatsOfPower.SeatsOfPowerTitleModelEntry TitleEntry
    {
        get { return this.titleEntry; }
        set { this.SetProperty(ref this.titleEntry, value); }
    }

    GameShared.DataID titleDID;
    public GameShared.DataID TitleDID
    {
        get { return this.titleDID; }
        set
        {
            // Every assignment reloads, even when the value is unchanged, because UpdateTitleData
            // is called after SetProperty unconditionally.
            this.SetProperty(ref this.titleDID, value);
            this.UpdateTitleData();
        }
    }

    /// <summary>
    /// The banner description for the person with this title (if there is one).
    /// This stores the info needed to show the banner art for the title.
    /// </summary>
    BannerDesc ownerBanner;
    public BannerDesc OwnerBanner
    {
        get { return this.ownerBanner; }
        set { this.SetProperty(ref this.ownerBanner, value); }
    }

    /// <summary>
    /// This command is used to transition to the SeatOfPowerInfo panel. This button is used
    /// inside the caravan panel to view info about the SoP you are currently at. It is also used
    /// in the hovercard.
    /// </summary>
    ICommand viewCurrentSoPDetailCommand;
    public ICommand ViewCurrentSoPDetailCommand
    {
        get
        {
            if (this.viewCurrentSoPDetailCommand == null)
            {
                this.viewCurrentSoPDetailCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.ViewCurrentSoPDetailPanel();
                    });
            }
            return this.viewCurrentSoPDetailCommand;
        }
    }

    /// <summary>
    /// This button is used inside the caravan panel in the view seat of power panel. Clicking this
    /// button takes you to the player's profile.
    /// </summary>
    ICommand viewOwnerProfileCommand;
    public ICommand ViewOwnerProfileCommand
    {
        get
        {
            if (this.viewOwnerProfileCommand == null)
            {
                this.viewOwnerProfileCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.ViewOwnerProfile();
                    });
            }
            return this.viewOwnerProfileCommand;
        }
    }

    private void ViewCurrentSoPDetailPanel()
    {
        // Queues the seat's info panel on the stack with SoPData as its model argument, then
        // closes the current queued panel.
        var options = new PanelOptions();
        options.panelType = PanelType.SeatOfPowerInfo;
        options.ModelInitArg = this.SoPData;
        var stack = ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack;
        stack.PushPanelDeferred(options);
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClosePanel();
    }

    private void ViewOwnerProfile()
    {
        // Opens the owner's profile by OwnerGuid, which is Guid.Empty when the title is unowned,
        // then closes the current queued panel.
        PlayerModel playerModel = ServiceProvider.Current.GetService<PlayerModel>();
        playerModel.ViewPlayerProfile(this.OwnerGuid);
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClosePanel();
    }

    /// <summary>
    /// This gets the specific title data and creates a new model entry for that specific title.
    /// IT SHOULD ONLY BE CALLED ONCE WHEN THE PREFAB IS CREATED.
    /// </summary>
    public void UpdateTitleData()
    {
        var titleTable = StaticDataProvider.Get<TitleMetadataTable>();
        TitleData = titleTable.Get(this.TitleDID);

        GameShared.SeatOfPowerMetadata sopData =  null;
        // A missing seat row is logged, and SoPData is then set to null.
        if (!StaticDataProvider.Get<GameShared.SeatOfPowerTable>().TryGet(this.TitleData.SeatOfPowerID,out sopData))
        {
            this.Logger.Error("Unable to get Seat Of Power Metadata for the seat id: " + this.TitleData.SeatOfPowerID);
        }
        this.SoPData = sopData;
        
        var seatModel = ServiceProvider.Current.GetRequiredService<GameClient.SeatsOfPower.SeatsOfPowerModel>();
        this.modelEntry = seatModel.GetOrCreateEntry(this.SoPData.DID);
        this.TitleEntry = this.modelEntry.GetOrCreateTitleEntry(this.TitleDID);
        // Each seat entry update re-runs UpdateTitleInfo through this handler; Dispose removes it.
        this.modelEntry.OnUpdated += new Action<GameClient.SeatsOfPower.SeatsOfPowerModelEntry>(SeatsOfPowerModelEntry_OnUpdated);
        // Puts this seat at the front of the model's request list, ahead of seats queued at the
        // back.
        seatModel.InsertSeatAtFrontOfRequestList(this.SoPData.DID);
        this.UpdateTitleInfo();
    }

    void UpdateTitleInfo()
    {
        // The male name is the default; an owner whose avatar uses female titles switches it to
        // the female name.
        this.FriendlyTitle = this.TitleData.FriendlyMaleName;
        // Case 1: this is the seat's owner title and the seat entry has an owner, so the owner
        // details come from the seat entry.
        if (this.SoPData.OwnerTitle.Equals(this.TitleDID) && !this.modelEntry.OwnerIID.Equals(System.Guid.Empty))
        {
            this.IsOwned = true;
            this.OwnerGuid = this.modelEntry.OwnerIID;
            this.IsOwnedByPlayer = OwnerGuid == PlayerModel.Current.MyPlayer.PlayerId;
            this.OwnerName = this.modelEntry.OwnerMetadata.Player.Name;
            this.OwnerBanner = new BannerDesc(this.modelEntry.OwnerMetadata.Player.banner);
            if (this.modelEntry.OwnerMetadata.Player.AvatarDescription.UsesFemaleTitles)
            {
                this.FriendlyTitle = this.TitleData.FriendlyFemaleName;
            }
        }
        else
        {
            // Case 2: the title entry has its own owner with metadata loaded; an owner GUID
            // without metadata falls through to the unowned case.
            if (this.TitleEntry.OwnerIID != System.Guid.Empty && this.TitleEntry.OwnerMetadata != null)
            {
                this.IsOwned = true;
                this.OwnerGuid = this.TitleEntry.OwnerIID;
                this.IsOwnedByPlayer = OwnerGuid == PlayerModel.Current.MyPlayer.PlayerId;
                this.OwnerName = this.TitleEntry.OwnerMetadata.Player.Name;
                this.OwnerBanner = new BannerDesc(this.TitleEntry.OwnerMetadata.Player.banner);
                if (this.TitleEntry.OwnerMetadata.Player.AvatarDescription.UsesFemaleTitles)
                {
                    this.FriendlyTitle = this.TitleData.FriendlyFemaleName;
                }
            }
            else
            {
                this.IsOwned = false;
                this.IsOwnedByPlayer = false;
                // OwnerGuid is cleared before UpdateNPCOwnerName runs, because that method sets a
                // name only when OwnerGuid is empty.
                this.OwnerGuid = System.Guid.Empty;
                this.OwnerBanner = null;
                // When the seat has no owner and the title entry's SeatID equals its TitleID, the
                // NPC name path is used; otherwise the localized unassigned text is shown.
                if (this.modelEntry.OwnerIID == System.Guid.Empty && this.TitleEntry.SeatID == this.TitleEntry.TitleID)
                {
                    UpdateNPCOwnerName();
                }
                else
                {
                    this.OwnerName = LocalizationService.Current.Get("SOP_UNASSIGNED", true);
                }
            }
        }
        // Both buff lists are rebuilt from the title metadata on every update, with HighlightRow
        // alternating from false, so three buffs get false, true, false.
        this.TitleBuffs.Clear();

        bool highlightRow = false;
        foreach (var buffEntry in this.TitleData.TitleBuffs)
        {
            var buff = new TitleBuff();
            buff.PropertyID = buffEntry.Key;
            buff.Amount = buffEntry.Value;
            buff.PropertyData = StaticDataProvider.Get<GameShared.PropertyTable>().Get(buff.PropertyID.ID);
            buff.HighlightRow = highlightRow;
            highlightRow = !highlightRow;

            this.TitleBuffs.Add(buff);
        }

        highlightRow = false;
        // The seat buff rows restart the alternation, so their first row is false as well.
        this.SeatBuffs.Clear();
        foreach (var buffEntry in this.TitleData.OwnerBuffs)
        {
            var buff = new TitleBuff();
            buff.PropertyID = buffEntry.Key;
            buff.Amount = buffEntry.Value;
            buff.PropertyData = StaticDataProvider.Get<GameShared.PropertyTable>().Get(buff.PropertyID.ID);
            buff.HighlightRow = highlightRow;
            highlightRow = !highlightRow;

            this.SeatBuffs.Add(buff);
        }

        highlightRow = false;
        // IsRuler depends only on static data: it is true when this title is the seat's owner
        // title, whether or not anyone holds it.
        this.IsRuler = this.SoPData.OwnerTitle.Equals(this.TitleDID);
    }


    /// <summary>
    /// The field is initialized when the object is created, so UpdateTitleInfo can clear and fill
    /// it during the first load from the constructor.
    /// </summary>
    Turbine.Collections.NotifyList<TitleBuff> titleBuffs = new Turbine.Collections.NotifyList<TitleBuff>(); 
    public Turbine.Collections.NotifyList<TitleBuff> TitleBuffs
    {
        get { return this.titleBuffs; }
        set { this.SetProperty(ref this.titleBuffs, value); }
    }

    Turbine.Collections.NotifyList<TitleBuff> seatBuffs = new Turbine.Collections.NotifyList<TitleBuff>();
    public Turbine.Collections.NotifyList<TitleBuff> SeatBuffs
    {
        get { return this.seatBuffs; }
        set { this.SetProperty(ref this.seatBuffs, value); }
    }

    private bool isOwned = false;
    public bool IsOwned
    {
        get { return this.isOwned; }
        set { this.SetProperty(ref this.isOwned, value); }
    }

    private bool isOwnedByPlayer = false;
    public bool IsOwnedByPlayer
    {
        get { return this.isOwnedByPlayer; }
        set { this.SetProperty(ref this.isOwnedByPlayer, value); }
    }

    private bool isRuler;
    public bool IsRuler
    {
        get { return this.isRuler; }
        set { this.SetProperty(ref this.isRuler, value); }
    }

    /// <summary>
    /// One buff row holds a property ID, its amount, and the property definition that decides how
    /// the amount is formatted.
    /// </summary>
    public class TitleBuff : NotificationObject
    {
        GameShared.DataID propertyId;

        public GameShared.DataID PropertyID
        {
            get { return this.propertyId; }
            set { this.SetProperty(ref this.propertyId, value); }
        }

        public float amount;
        public float Amount
        {
            get { return this.amount; }
            set
            {
                this.SetProperty(ref this.amount, value);
                // FormattedAmount is derived from Amount, so a change notification is raised for
                // it too.
                this.RaisePropertyChanged("FormattedAmount");
            }
        }

        bool highlightRow;
        public bool HighlightRow
        {
            get { return this.highlightRow; }
            set { this.SetProperty(ref this.highlightRow , value); }
        }

        public string FormattedAmount
        {
            get
            {
                // Example: a percentage property with amount 0.125 shows "+12.5%", and a plain
                // property with 7.6 shows "+8". Math.Round rounds halves to even, so 2.5 shows
                // "+2". A null PropertyData uses the plain form.
                if (PropertyData != null && PropertyData.Percentage)
                {
                    return string.Format("+{0}%", Math.Round(this.amount * 100f, 2));
                }
                else
                {
                    return string.Format("+{0}", Math.Round(this.amount));
                }
            }
        }

        GameShared.Property propertyData;
        public GameShared.Property PropertyData
        {
            get { return this.propertyData; }
            set
            {
                this.SetProperty(ref this.propertyData, value);
                // The Percentage flag of PropertyData picks the format, so the formatted text is
                // announced again when PropertyData changes.
                this.RaisePropertyChanged("FormattedAmount");
            }
        }
    }

    GameShared.TitleMetadata titleData;
    public GameShared.TitleMetadata TitleData
    {
        get { return this.titleData; }
        set { this.SetProperty(ref this.titleData, value); }
    }

    /// <summary>
    /// The updated entry argument is ignored; the stored modelEntry and TitleEntry are read again
    /// instead.
    /// </summary>
    private void SeatsOfPowerModelEntry_OnUpdated(GameClient.SeatsOfPower.SeatsOfPowerModelEntry seatEntry)
    {
        UpdateTitleInfo();
    }

    private void UpdateNPCOwnerName()
    {
        if (System.Guid.Empty == this.OwnerGuid)
        {
            // An active bubble, meaning a non-empty bubble allegiance with nonzero seconds
            // remaining, shows NO_OWNER instead of the NPC camp's name.
            if (this.modelEntry != null
                && this.modelEntry.BubbleAllegianceID != System.Guid.Empty
                && this.modelEntry.SecondsRemainingOnBubble != 0)
            {
                this.OwnerName = NO_OWNER;
            }
            else if (this.SoPData != null)
            {
                // The camp comes from the seat's NPCCamp ID in the PvE camp table.
                this.OwnerName = StaticDataProvider.Get<GameShared.PvECampTable>().GetCamp(this.SoPData.NPCCamp).FriendlyName;
            }
            else
            {
                this.OwnerName = NO_OWNER;
            }
        }
    }

    /// <summary>
    /// Removing a newly created delegate works because delegates with the same target and method
    /// compare equal. Without this step, the seat entry keeps this object alive and keeps updating
    /// it.
    /// </summary>
    public void Dispose()
    {
        if (this.modelEntry != null)
        {
            this.modelEntry.OnUpdated -= new Action<GameClient.SeatsOfPower.SeatsOfPowerModelEntry>(SeatsOfPowerModelEntry_OnUpdated);
        }
    }
}
