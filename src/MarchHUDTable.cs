/*
 * Builds the sidebar tab that lists marches. The container is refreshed when the march cache
 * reports an update, or when the Castle or Maester's Tower is upgraded. On each refresh it
 * re-reads the slot cap and active count, updates the "active of max" title, and rebuilds Entries
 * in a fixed order: one row per active march, one per free owned slot, then at most one locked
 * row. Each MarchHUDSidebarContainerEntry either wraps a march or stands for an idle slot, and its
 * GoTo command opens the matching dialog or scene.
 */
using GameClient;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;

public class MarchHUDSidebarContainer : HUDSidebarContainer
{
    private static readonly DataID maxMarchDID = DataID.GetOrCreate("driven_MarchSlots");
    private const string MaxMarchPropertyName = "driven_MarchSlots";

    private int marchesActive;
    private int marchesMax;
    private string marchesTitle;
    private int marchesLeft;
    private bool marchesOut;

    private NotifyList<MarchHUDSidebarContainerEntry> entries = new NotifyList<MarchHUDSidebarContainerEntry>();

    /// <summary>
    /// The container subscribes to both events and then refreshes once, so the tab is filled before
    /// any event fires.
    /// </summary>
    public MarchHUDSidebarContainer(HUDSidebarManager statusManager) : base(statusManager)
    {
        MyMarchesCache.Current.OnMarchesUpdated += OnMarchesUpdated_UpdateMarches;
        BuildingModel.Current.BuildingUpgraded += BuildingModel_BuildingUpgraded;
        OnMarchesUpdated_UpdateMarches();
    }

    protected override HUDSidebarManager.TabOpenType TabType
    {
        get { return HUDSidebarManager.TabOpenType.Marches; }
    }

    public int MarchesActive
    {
        get { return marchesActive; }
        set
        {
            // The title and MarchesOut are updated only when the value really changes. MarchesOut
            // is read from the cache, not from the assigned value.
            if (SetProperty(ref marchesActive, value))
            {
                MarchesOut = MyMarchesCache.Current.MarchesOutAndCreating > 0;
                UpdateMarchTitle();
            }
        }
    }

    public int MarchesMax
    {
        get { return marchesMax; }
        set
        {
            if (SetProperty(ref marchesMax, value))
            {
                UpdateMarchTitle();
            }
        }
    }

    public string MarchesTitle
    {
        get { return marchesTitle; }
        set { SetProperty(ref marchesTitle, value); }
    }

    public int MarchesLeft
    {
        get { return marchesLeft; }
        set { SetProperty(ref marchesLeft, value); }
    }

    public bool MarchesOut
    {
        get { return marchesOut; }
        set { SetProperty(ref marchesOut, value); }
    }

    public NotifyList<MarchHUDSidebarContainerEntry> Entries
    {
        get { return entries; }
        set { SetProperty(ref entries, value); }
    }

    protected override void OnDestroyInternal()
    {
        MyMarchesCache.Current.OnMarchesUpdated -= OnMarchesUpdated_UpdateMarches;
        BuildingModel.Current.BuildingUpgraded -= BuildingModel_BuildingUpgraded;
    }

    private void OnMarchesUpdated_UpdateMarches()
    {
        UpdateMarchSlotsHUD();
    }

    /// <summary>
    /// Only these two buildings trigger a refresh here, presumably because they can change the
    /// march slot cap.
    /// </summary>
    private void BuildingModel_BuildingUpgraded(BuildingModelEntry obj)
    {
        if (obj.BuildingDID == ReservedDataID.Castle ||
            obj.BuildingDID == ReservedDataID.MaestersTower)
        {
            UpdateMarchSlotsHUD();
        }
    }

    /// <summary>
    /// MarchesMax is set before MarchesActive, and MarchesLeft is derived from both. For example, a
    /// cap of 3 with 1 march out gives 2 free slots, so the list holds 1 march row, 2 idle owned
    /// rows and possibly 1 locked row.
    /// </summary>
    private void UpdateMarchSlotsHUD()
    {
        MarchesMax = (int) Turbine.ServiceProvider.Current.GetRequiredService<PropertyModel>().GetValueForProperty(maxMarchDID);
        MarchesActive = MyMarchesCache.Current.MarchesOutAndCreating;
        MarchesLeft = MarchesMax - MarchesActive;

        ClearMarchEntries();
        AddMarchEntriesCurrentlyMarching();
        AddMarchEntriesOwnedIdle();
        AddMarchEntriesNonOwned();
    }

    private void ClearMarchEntries()
    {
        Entries.Clear();
    }

    private void AddMarchEntriesCurrentlyMarching()
    {
        foreach (var march in MyMarchesCache.Current.MyActiveMarches)
        {
            Entries.Add(new MarchHUDSidebarContainerEntry(march));
        }
    }

    /// <summary>
    /// If MarchesLeft is zero or negative, the loop adds no idle rows.
    /// </summary>
    private void AddMarchEntriesOwnedIdle()
    {
        for (var i = 0; i < MarchesLeft; i++)
        {
            Entries.Add(new MarchHUDSidebarContainerEntry(MarchOwnership.Owned));
        }
    }

    /// <summary>
    /// A locked row is added only when more marches can be unlocked. Its ownership value records
    /// which requirement blocks the slot.
    /// </summary>
    private void AddMarchEntriesNonOwned()
    {
        MarchOwnership requirement;
        if (MarchSlotUtils.IsAdditionalMarchesAvailable(out requirement))
        {
            Entries.Add(new MarchHUDSidebarContainerEntry(requirement));
        }
    }

    private void UpdateMarchTitle()
    {
        Title = string.Format(LocalizationService.Current.Get("TIMERS_MARCHESACTIVE"), MarchesActive, MarchesMax);
    }
}

/// <summary>
/// One sidebar row. It is either an active march (MarchObject is set, so the row is not idle) or an
/// idle slot that is owned or locked behind a requirement given by Ownership.
/// </summary>
public class MarchHUDSidebarContainerEntry : NotificationObject, ITargetSelector
{
    #region Private Properties
    private bool isIdle;
    private string idleStatus;
    private bool isOwned;
    private string spriteName;
    private string gotoSpriteName;
    private MarchOwnership Ownership;
    private MarchResponseObject marchObject;
    #endregion

    #region Constructors and Initializers
    /// <summary>
    /// Idle slot row. It is owned only when the ownership is Owned, and its text and icons follow
    /// from that.
    /// </summary>
    public MarchHUDSidebarContainerEntry(MarchOwnership ownership)
    {
        IsIdle = true;
        this.Ownership = ownership;
        this.IsOwned = Ownership == MarchOwnership.Owned;
        UpdateRowInformation();

    }

    /// <summary>
    /// Active march row. It is always owned, and assigning MarchObject clears IsIdle.
    /// </summary>
    public MarchHUDSidebarContainerEntry(MarchResponseObject marchObject)
    {
        this.MarchObject = marchObject;
        this.IsOwned = true;
        UpdateRowInformation();
    }
    #endregion

    #region Public Properties
    public bool IsIdle
    {
        get { return isIdle; }
        set { SetProperty(ref isIdle, value); }
    }

    public string IdleStatus
    {
        get { return idleStatus; }
        set { SetProperty(ref idleStatus, value); }
    }

    public bool IsOwned
    {
        get { return isOwned; }
        set { SetProperty(ref isOwned, value); }
    }

    public string SpriteName
    {
        get { return spriteName; }
        set { SetProperty(ref spriteName, value); }
    }

    public string GoToSpriteName
    {
        get { return gotoSpriteName; }
        set { SetProperty(ref gotoSpriteName, value); }
    }


    public MarchResponseObject MarchObject
    {
        get { return marchObject; }
        set
        {
            SetProperty(ref marchObject, value);
            // IsIdle is recomputed on every assignment, so a null march makes the row idle again.
            IsIdle = (marchObject == null);
        }

    }
    #endregion

    #region Private Properties
    private ICommand goToCommand;

    public ICommand GoToCommand
    {
        get
        {
            // The command is created on first access and reused after that. CanGoTo always allows
            // it.
            return goToCommand ?? (goToCommand = new RelayCommand(GoTo, CanGoTo));
        }
    }

    /// <summary>
    /// Owned rows show a short notice and move to the combat map. Locked rows open the dialog for
    /// adding a march slot with this row's requirement.
    /// </summary>
    private void GoTo(object args)
    {
        if (IsOwned)
        {
            HandleGoToIdleOwned();

        }
        else
        {
            HandleGoToIdleUnowned();
        }
    }

    private void HandleGoToIdleOwned()
    {
        DialogUtils.CreateCookie(LocalizationService.Current.Get("MARCH_HUD_USE_SLOT_TITLE"), LocalizationService.Current.Get("MARCH_HUD_USE_SLOT_MESSAGE"), DialogUtils.CookieType.SLOW);

        // The scene transition is requested only when the game is not already in the combat map
        // mode.
        if (GameModeManager.Current.CurrentMode != eGameMode.CombatMap)
        {
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap);
        }
    }

    /// <summary>
    /// IdleStatus first holds a localization key and is then replaced by its localized text. The
    /// icon pair comes from Ownership: every requirement case and CurrentlyGathering use the add
    /// icons, Owned uses the march icons, and any other value leaves SpriteName empty.
    /// </summary>
    private void UpdateRowInformation()
    {
        if (IsOwned)
        {
            IdleStatus = "MARCH_HUD_IDLESTATUS_IDLE";
        }
        else
        {
            IdleStatus = "MARCH_HUD_IDLESTATUS_UNOWNED";
        }
        IdleStatus = LocalizationService.Current.Get(IdleStatus);

        SpriteName = string.Empty;
        switch (Ownership)
        {
            case MarchOwnership.RequiresMaester:
            case MarchOwnership.RequiresKeepLevel:
            case MarchOwnership.RequiresResearch:
            case MarchOwnership.CurrentlyGathering:
                SpriteName = "icon_add_march.png";
                GoToSpriteName = "icon_nav_plus.png";
                break;
            case MarchOwnership.Owned:
                SpriteName = "icon_march.png";
                GoToSpriteName = "icon_nav_arrow.png";
                break;
        }
    }

    private void HandleGoToIdleUnowned()
    {
        DialogUtils.AddMarchSlotDialog(Ownership);
    }

    private bool CanGoTo(object args)
    {
        return true;
    }
    #endregion

    /// <summary>
    /// Every row points to the same military research target.
    /// </summary>
    public DataID GetTargetDataID()
    {
        return DataID.GetOrCreate("research_Military");
    }

    /// <summary>
    /// No target amount is ever supplied: the method always returns false with 0.
    /// </summary>
    public bool GetTargetValue(out int targetAmount)
    {
        targetAmount = 0;
        return false;
    }
}
