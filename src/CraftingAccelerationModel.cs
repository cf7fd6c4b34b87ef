/*
 * Runs the speed-up panel for a crafting job in the selected building. Initialize takes the
 * crafting model from its argument for names and the finish command, and binds remaining seconds
 * and finish-now cost once from the building in the selection service. InitAcceleratorList
 * collects crafting-type speed-up items, smallest speed-up first. UseAccelerator speeds up the
 * crafting's production target through the crafting service, updates analytics, the inventory
 * cache and the crafting notification, and afterwards clears every panel when the job can be
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using ServiceClients;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using CraftingServiceClient;

public class CraftingAccelerationModel : BaseAccelerationModel
{
    private BuildingCraftingModel craftingModel;

    public static readonly IBindingTarget FinishNowCostProperty = PropertyBindingTarget.Register<CraftingAccelerationModel>("FinishNowCost");
		
    private ILogger Log { get; set; }

    /// <inheritdoc />
    public override void Initialize(object arg, object panelType)
    {
        this.Log = LogManager.GetLogger<CraftingAccelerationModel>();
        // The argument must be a BuildingCraftingModel, or the cast throws; it supplies the name,
        // icon, finish command and collect check.
        this.craftingModel = (BuildingCraftingModel) arg;
        this.AccelerationType = "CRAFTING";
        this.TargetName = this.craftingModel.ItemCrafting.Name;
        this.IconName = this.craftingModel.ItemCrafting.Sprite;
        this.ActionDescription = string.Empty;

        this.bindingsCollection = new BindingsCollection(this);
        // Times come from the building in the selection service, not from the argument, so both
        // must refer to the same crafting job for the panel to agree.
        BindingBase timeRemainingBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding, "CraftingModel.SecondsRemaining", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(BaseAccelerationModel.TimeRemainingProperty, timeRemainingBinding);

        // Binds to the building's own FinishNowCost, not to a path inside its crafting model.
        BindingBase finishNowCostBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding, "FinishNowCost", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(CraftingAccelerationModel.FinishNowCostProperty, finishNowCostBinding);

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

        // The total duration also comes from the selected building's crafting model.
        this.TotalTime = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.CraftingModel.TotalDuration;

        NotifyList<ItemModelEntry> items = ItemModel.Current.SortedItemEntries;
        for (int i = 0; i < items.Count; i++)
        {
            // Only crafting-type speed-up items are offered, sorted below by amount, smallest
            // first.
            if (items[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Crafting))
                this.AddAccelerationEntry(items[i].ItemStaticData, this.Accelerators);
        }

        this.Accelerators.Sort((x, y) => x.ItemEntry.ItemStaticData.SpeedupAmount.CompareTo(y.ItemEntry.ItemStaticData.SpeedupAmount));

        base.InitAcceleratorList();
    }

    [Pure]
    public override IPromise UseAccelerator(DataID itemDID, int quantity, AccelerationEntry accEntry)
    {
        InventoryItem preRequestItem;
        base.UseAccelerator(itemDID, quantity, accEntry);
            
        var req = ServiceProvider.Current.GetRequiredService<CraftingService>();

        var selectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
        var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        // The speed-up targets the crafting's production target, not the building; the building ID
        // is kept apart for the notification lookup.
        var speedupTargetID = selectionService.SelectedBuilding.CraftingModel.ProductionTarget;
        var buildingIID = selectionService.SelectedBuilding.IID;
        var itemCraftingDID = selectionService.SelectedBuilding.CraftingModel.ItemCrafting.DID;

        // Inventory snapshot keyed by the production target, taken before the request for the
        // analytics call.
        ServiceProvider.Current.GetRequiredService<InventoryCache>().TryGetItem(speedupTargetID, out preRequestItem);

        return req.SpeedupDeferred(selectionService.SelectedBuilding.CraftingModel.ProductionTarget, itemDID, quantity)
            .Then(scheduler, inventoryResponse =>
            {
                // Analytics records the crafted item's data ID where the building version records
                // the building's.
                AnalyticEventUtils.Speedup(speedupTargetID, itemCraftingDID, itemDID, quantity, inventoryResponse, preRequestItem);

                var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse);
                // The crafting notification is found by building ID, not by production target.
                this.UpdateNotification(buildingIID);
            })
            .Catch(exc =>
            {
                // Logs the failure and hands it to the shared error handler before the next step
                // of the chain.
                this.Log.Error("Failed to speedup crafting [{0}] with [{1}] of [{2}]! \n{3}", speedupTargetID, quantity, itemDID.Name, exc);
                CommonErrorHandler.Handle(exc);
            }).Then(() =>
            {
                // Chained after the first catch; CanCollect is read from the model passed to
                // Initialize, and when it holds, the whole panel stack is cleared rather than one
                // panel.
                if (this.craftingModel.CanCollect)
                {
                    ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
                }
            })
            .Catch(exc =>
            {
                // Errors from the panel step go to the shared handler as well.
                CommonErrorHandler.Handle(exc);
            }); 
    }
    /// <summary>
    /// Updates the first crafting notification whose building ID matches and stops; skipped where
    /// notifications are unsupported, and exceptions are logged rather than rethrown.
    /// </summary>
    private void UpdateNotification(long iid)
    {
        if (!NotificationService.Current.IsSupported)
        {
            return;
        }

        try
        {
            var notifications = NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingCraftingPushNotification>();
            foreach (var notification in notifications)
            {
                if (notification.BuildingIID == iid)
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

    public override ICommand FinishNowCommand
    {
        // Delegates to the crafting model's own finish command.
        get { return this.craftingModel.FinishCraftNowCommand; }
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
