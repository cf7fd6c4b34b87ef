/*
 * Runs the speed-up panel for one research entry passed to Initialize. Remaining time and
 * finish-now cost are bound once from that entry, and the total time is its finish minus its
 * start. UseAccelerator sends the research and item data IDs to the research service, then logs
 * analytics, refreshes inventory and reschedules the notification matching both the tower and the
 * research. Finish-now opens a gold-spend confirmation; only confirming runs FinishResearchNow on
 * the highest-level maesters tower. Commands and the tower are created or looked up once and
 * cached.
 */
using System;
using System.Collections.Generic;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using ResearchServiceClient;
using ServiceClients;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

public class ResearchAccelerationModel : BaseAccelerationModel
{
    private ResearchModelEntry researchEntry;
    private BuildingModelEntry maesterTower;

    /// <summary>
    /// Both commands are created on first use and cached, so every read returns the same instance.
    /// </summary>
    private ICommand finishNowCommand;
    private ICommand confirmedFinishNowCommand;

    public static readonly IBindingTarget FinishNowCostProperty = PropertyBindingTarget.Register<ResearchAccelerationModel>("FinishNowCost");
		
    private ILogger Log { get; set; }

    public ResearchModelEntry ResearchEntry
    {
        get
        {
            return this.researchEntry;
        }
        set
        {
            this.SetProperty<ResearchModelEntry>(ref this.researchEntry, value, "ResearchEntry");
        }
    }

    /// <inheritdoc />
    public override void Initialize(object arg, object panelType)
    {
        this.Log = LogManager.GetLogger<CraftingAccelerationModel>();
        // The argument must be a ResearchModelEntry, or the cast throws; every other member reads
        // this entry.
        this.ResearchEntry = (ResearchModelEntry) arg;
        this.AccelerationType = "RESEARCHING";
        this.TargetName = this.ResearchEntry.TechStaticData.Name;
        this.IconName = this.ResearchEntry.TechStaticData.Icon;
        this.ActionDescription = string.Empty;

        this.bindingsCollection = new BindingsCollection(this);
        BindingBase timeRemainingBinding = Binding.Create(this.ResearchEntry, "TimeRemaining", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(BaseAccelerationModel.TimeRemainingProperty, timeRemainingBinding);

        BindingBase finishNowCostBinding = Binding.Create(this.ResearchEntry, "FinishNowCost", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(ResearchAccelerationModel.FinishNowCostProperty, finishNowCostBinding);

        base.Initialize(arg, panelType);
    }

    protected override void InitAcceleratorList()
    {
        if (null == this.Accelerators)
        {
            this.accelerators = new List<AccelerationEntry>();
        }
        else
        {
            this.accelerators.Clear();
        }

        // Total time is the in-progress research span in seconds, e.g. a finish 30 minutes after
        // the start gives 1800.
        this.TotalTime = (float) (this.ResearchEntry.ResearchInProgress.finish_time - this.ResearchEntry.ResearchInProgress.start_time).TotalSeconds;

        NotifyList<ItemModelEntry> items = ItemModel.Current.SortedItemEntries;
        for (int i = 0; i < items.Count; i++)
        {
            // Only research-type speed-up items are offered, sorted below by amount, smallest
            // first.
            if (items[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Research))
                this.AddAccelerationEntry(items[i].ItemStaticData, this.Accelerators);
        }

        this.Accelerators.Sort((x, y) => x.ItemEntry.ItemStaticData.SpeedupAmount.CompareTo(y.ItemEntry.ItemStaticData.SpeedupAmount));

        base.InitAcceleratorList();
    }

    public override IPromise UseAccelerator(DataID itemDID, int quantity, AccelerationEntry accEntry)
    {

        InventoryItem preRequestItem;
        base.UseAccelerator(itemDID, quantity, accEntry);

        var req = ServiceProvider.Current.GetRequiredService<ResearchService>();

        var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        // The entry ID keys the inventory snapshot, analytics and the notification match, while
        // the request itself sends the entry's data ID.
        var speedupTargetID = ResearchEntry.ID;
        // Taken from the entry's own tower, not from this class's MaestersTower property.
        var buildingIID = this.ResearchEntry.MaestersTower.IID;

        ServiceProvider.Current.GetRequiredService<InventoryCache>().TryGetItem(speedupTargetID, out preRequestItem);

        // Both data IDs are sent as longs.
        return req.SpeedupDeferred((long)ResearchEntry.DataID, (long)itemDID, quantity)
            .Then(scheduler, inventoryResponse =>
            {
                AnalyticEventUtils.Speedup(speedupTargetID, ResearchEntry.DataID, itemDID, quantity, inventoryResponse, preRequestItem);

                var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse);
                // The notification must match the tower and the research entry together.
                this.UpdateNotification(buildingIID, speedupTargetID);
            })
            .Catch(exc =>
            {
                // Logs the research data ID and hands the failure to the shared error handler.
                this.Log.Error("Failed to speedup research [{0}] with [{1}] of [{2}]! \n{3}", ResearchEntry.DataID, quantity, itemDID.Name, exc);
                GameClient.CommonErrorHandler.Handle(exc);
            });
    }

    /// <summary>
    /// Updates the first research notification matching both the building ID and the research ID,
    /// then stops; skipped where notifications are unsupported, and exceptions are logged rather
    /// than rethrown.
    /// </summary>
    private void UpdateNotification(long iid, long researchIID)
    {
        if (!NotificationService.Current.IsSupported)
        {
            return;
        }

        try
        {
            var notifications = NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingResearchPushNotification>();
            foreach (var notification in notifications)
            {
                if (notification.BuildingIID == iid && notification.ResearchModelEntryIID == researchIID)
                {
                    NotificationService.Current.LocalCoordinator.Update(notification);
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            this.Log.Error("Failed to reschedule notification: {0}", ex);
        }
    }

    public BuildingModelEntry MaestersTower
    {
        get
        {
            // Looked up on first read and cached; a null result leads to another lookup on the
            // next read.
            if (this.maesterTower == null)
            {
                maesterTower = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.MaestersTower);
            }
            return this.maesterTower;
        }
    }

    public override ICommand FinishNowCommand
    {
        get
        {
            if (this.finishNowCommand == null)
            {
                // This command only opens the confirmation; it spends nothing itself.
                this.finishNowCommand = new RelayCommand(arg => this.OpenConfirmResearchNow());
            }
            return this.finishNowCommand;
        }
    }
    private void OpenConfirmResearchNow()
    {
        string techName = LocalizationService.Current.Get(ResearchEntry.TechStaticData.Name);
        // The message shows FinishNowCost as it is when the dialog opens.
        string confirmationMsg = string.Format(LocalizationService.Current.Get("GOLDSPEND_RESEARCHTHIS"), FinishNowCost);

        // The spend runs only if the dialog invokes the confirmed command.
        DialogUtils.ConfirmGoldSpendDialog(techName, confirmationMsg, this.ConfirmedFinishNowCommand);
    }

    public ICommand ConfirmedFinishNowCommand
    {
        get
        {
            if (this.confirmedFinishNowCommand == null)
            {
                // Finishes the research through the cached tower's researching model, returning
                // its promise to the command.
                this.confirmedFinishNowCommand = new PromiseCommand(arg =>
                                                 this.MaestersTower.ResearchingModel.FinishResearchNow(this.ResearchEntry));
            }
            return this.confirmedFinishNowCommand;
        }
    }

    public override long FinishNowCost
    {
        get { return this.finishNowCost; }
        set
        {
            this.SetProperty<long>(ref this.finishNowCost, value, "FinishNowCost");
        }
    }
}
