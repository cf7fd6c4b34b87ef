using System;
using GameClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Collections;

public class HUDTimerEntry_Builder : HUDTimerEntry
{
    private enum BuilderState { Invalid, Unowned, OwnedIdle, TemporaryIdle, Active };
    public int BuilderIndex;

    private BuilderModelEntry builderEntry;
    private BuilderState currentState;

    private void OnEnable()
    {
        RefreshBuilderActive();
    }

    /// <summary>
    /// Reuses SecondsAvailable as its store; when the time reaches zero or below, the builder entry
    /// is marked unowned.
    /// </summary>
    public int TemporaryTimeRemaining
    {
        get { return SecondsAvailable; }
        set
        {
            RaisePropertyChanging("TemporaryTimeRemaining");
            SecondsAvailable = value;
            RaisePropertyChanged("TemporaryTimeRemaining");

            if (TemporaryTimeRemaining <= 0 && BuilderEntry != null)
            {
                BuilderEntry.IsOwned = false;
            }
        }
    }

    public bool ShowTemporaryTime
    {
        get { return IsAvailable; }
        set
        {
            // IsAvailable already raises OnUpdate on change, so a real change raises it twice.
            bool wasAvailable = IsAvailable;

            RaisePropertyChanging("ShowTemporaryTime");
            IsAvailable = value;
            RaisePropertyChanged("ShowTemporaryTime");

            if (wasAvailable != IsAvailable)
            {
                TriggerOnUpdate();
            }
        }
    }

    public BuilderModelEntry BuilderEntry
    {
        get { return builderEntry; }
        set
        {
            SetProperty(ref this.builderEntry, value);
            UpdateActivityState();
        }
    }

    void Start()
    {
        InventoryCache inventoryCache = Turbine.ServiceProviderExtensions.GetRequiredService<InventoryCache>(Turbine.ServiceProvider.Current);
        inventoryCache.InventoryUpdated += InventoryCache_InventoryUpdate;
        HandleInventoryUpdate();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        InventoryCache inventoryCache = Turbine.ServiceProviderExtensions.GetRequiredService<InventoryCache>(Turbine.ServiceProvider.Current);
        inventoryCache.InventoryUpdated -= InventoryCache_InventoryUpdate;
    }

    private void InventoryCache_InventoryUpdate(object sender, InventoryUpdatedEventArgs args)
    {
        // Only changes to the builder bag affect this entry.
        if (args.BagType != ReservedDataID.BuilderBag)
            return;

        HandleInventoryUpdate();
    }

    /// <summary>
    /// Monitor builder inventory bag on builder changed.
    /// </summary>
    private void HandleInventoryUpdate()
    {
        RefreshBuilderActive();
        UpdateActivityState();
    }

    /// <summary>
    /// Refresh builder active
    /// </summary>
    private void RefreshBuilderActive()
    {
        INotifyList<BuilderModelEntry> builderList = Turbine.ServiceProviderExtensions.GetRequiredService<BuilderModel>(Turbine.ServiceProvider.Current).BuilderList;

        // Builders after the first are shown only if either this slot or the one before it is
        // owned, so at most one unowned slot follows the owned ones. BuilderIndex must be below
        // the list's count.
        if (this.BuilderIndex >= 1 && (!builderList[BuilderIndex].IsOwned && !builderList[BuilderIndex - 1].IsOwned))
        {
            this.Hidden = true;
        }
        else
        {
            this.Hidden = false;
        }
    }

    protected override void RefreshTimers()
    {
        base.RefreshTimers();
        UpdateActivityState();

        switch (currentState)
        {
            case BuilderState.TemporaryIdle:
                // Truncated to whole seconds; once this reaches zero or below, the setter marks
                // the builder unowned.
                TemporaryTimeRemaining = (int)(BuilderEntry.TempBuilderEndTime - DateTimeService.Current.UtcNow).TotalSeconds;
                break;
            case BuilderState.Active:
                this.SecondsRemaining = this.BuilderEntry.SecondsRemaining;
                
                var nowUtc = DateTimeService.Current.UtcNow;               
                // Rebuilds the start from the current time so the fill bar matches the builder's
                // own remaining time. Example: total 100 s and 40 s left gives a start 60 s ago
                // and a finish 40 s from now.
                float elapsedSeconds = this.BuilderEntry.TotalTime - this.BuilderEntry.SecondsRemaining;
                
                this.StartTimeUtc = nowUtc.AddSeconds(-elapsedSeconds);
                this.FinishTimeUtc = this.StartTimeUtc.AddSeconds(this.builderEntry.TotalTime);
                break;
        }
    }

    public override void UpdateActivityState()
    {
        RefreshBuilderState();

        switch (currentState)
        {
            case BuilderState.Unowned:
                Text = "BUILDER_UNOWNED";
                IsIdle = false;
                ShowTemporaryTime = false;
                break;
            case BuilderState.OwnedIdle:
            case BuilderState.TemporaryIdle:
                Text = "BUILDER_INACTIVE";
                IsIdle = true;
                // Only non-permanent builders show the countdown for their remaining temporary
                // time.
                ShowTemporaryTime = !BuilderEntry.IsPermanent;
                break;
            case BuilderState.Active:
                Text = BuilderEntry.ModelEntry.BuildingStaticData.Name;
                IsIdle = false;
                ShowTemporaryTime = false;
                break;
            default:
                throw new System.InvalidOperationException("Reached an invalid state in the HUDTimerBuilder.");
        }
    }

    private void RefreshBuilderState()
    {
        currentState = BuilderState.Invalid;

        if (BuilderEntry == null || !BuilderEntry.IsOwned)
        {
            currentState = BuilderState.Unowned;
            return;
        }

        // An owned builder with no building assigned, or no seconds left, counts as idle even if
        // the other value says otherwise.
        if (BuilderEntry.SecondsRemaining == 0 || BuilderEntry.ModelEntry == null)
        {
            if (BuilderEntry.IsPermanent)
            {
                currentState = BuilderState.OwnedIdle;
            }
            else
            {
                currentState = BuilderState.TemporaryIdle;
            }

            return;
        }

        currentState = BuilderState.Active;
    }

    public override void PerformHUDTimerAction()
    {
        // Take us to the build/recruit panel
        if (BuilderEntry == null || !BuilderEntry.IsOwned)
        {
            BuilderModel.Current.PurchaseBuilderDialogDeferred();
            return;
        }

        // Take us to the proper building
        if (BuilderEntry.ModelEntry != null)
        {
            BuildingModel.Current.GoToBuildingModelEntry(BuilderEntry.ModelEntry, true);

            // Skip prompt to finish production and instantly finish if player has click on Finish Now. Otherwise, open up BuildingAccelerationModel
            if (this.BuilderEntry.InstantFinish)
            {
                this.BuilderEntry.ModelEntry.FinishNowDeferred(true, true);
            }
            else
            {
                // Push panel to bring up the finish immediately prompt model
                PanelOptions options = new GameClient.PanelOptions();
                options.panelType = PanelType.AccelerationBuilding;
                options.DataContext = new BuildingAccelerationModel();
                options.ModelInitArg = this.BuilderEntry.ModelEntry.ProductionModel;
                Turbine.ServiceProviderExtensions.GetRequiredService<PanelViewService>(Turbine.ServiceProvider.Current).PanelViewStack.PushPanelDeferred(options);
            }
        }
        else
        {
            BuildingModel.Current.GoToBuilding(GetGoToBuilding (), true);
        }
    }

    /// <summary>
    /// Figures out which building we should use for go to building.
    /// </summary>
    /// <returns>The building to go to.</returns>
    private DataID GetGoToBuilding()
    {
        DataID goToBuilding = DataID.Invalid;

        // Current recommended quest has precedence.
        goToBuilding = CurrentQuestRecommendedBuilding();
        if (goToBuilding != DataID.Invalid) { return goToBuilding; }

        // See if another quest is recommended.
        goToBuilding = OtherQuestRecommendedBuilding();
        if (goToBuilding != DataID.Invalid) { return goToBuilding; }

        // Pick the first building that you can upgrade.
        goToBuilding = BuildingModel.Current.UpgradableBuildingSoftReqs();
        if (goToBuilding != DataID.Invalid) { return goToBuilding; }

        // Pick the first building you can build.
        goToBuilding = BuildingModel.Current.UpgradableBuildingHardReqs();
        if (goToBuilding != DataID.Invalid) { return goToBuilding; }

        // You have all the buildings.  Go to the castle.
        return ReservedDataID.Castle;
    }

    /// <summary>
    /// Finds the goto building of the current recommended quest, if the building is not being upgraded.
    /// </summary>
    /// <returns>The building to recommend.</returns>
    private DataID CurrentQuestRecommendedBuilding()
    {
        // Current recommended quest has precedence
        // Quest is not claimable
        // Quest goes to building
        // Goto building is not upgrading
        if (GameClient.QuestModel.Current.CurrentRecommendedQuest != null
            && GameClient.QuestModel.Current.CurrentRecommendedQuest.QuestData.GoToType == "building"
            && !GameClient.QuestModel.Current.CurrentRecommendedQuest.IsClaimable)
        {
            BuildingModelEntry building = GameClient.BuildingModel.Current.BuildingEntryForDID(GameClient.QuestModel.Current.CurrentRecommendedQuest.QuestData.GoToTarget);
            if (building != null && !building.IsUpgrading)
            {
                return GameClient.QuestModel.Current.CurrentRecommendedQuest.QuestData.GoToTarget;
            }
        }

        return DataID.Invalid;
    }

    /// <summary>
    /// Finds the goto building of a possible quest, if the building is not being upgraded.
    /// </summary>
    /// <returns>The building to recommend.</returns>
    private DataID OtherQuestRecommendedBuilding()
    {
        // Check other quests for a non-upgrading goto building.
        foreach (QuestModelEntry quest in GameClient.QuestModel.Current.OrderedQuestList)
        {
            // Quest is not claimable
            // Quest goes to building
            // Goto building is not upgrading
            if (quest != null
                && quest.QuestData.GoToType == "building"
                && !quest.IsClaimable)
            {
                BuildingModelEntry building = GameClient.BuildingModel.Current.BuildingEntryForDID(quest.QuestData.GoToTarget);
                if (building != null && !building.IsUpgrading)
                {
                    return quest.QuestData.GoToTarget;
                }
            }
        }

        return DataID.Invalid;
    }
}
