/*
 * Runs the speed-up panel for upgrading the building picked in the building selection service.
 * Initialize reads that building, fills the display text and binds remaining seconds, finish-now
 * cost and the instant-finish flag once from its production model, then hands over to the base
 * class. InitAcceleratorList collects building-type speed-up items, sorted by speed-up amount.
 * UseAccelerator sends the speed-up to the building service, then on the Unity scheduler logs
 * analytics, refreshes the inventory cache, reschedules the completion notification and resets the
 * selection. Setting CanFreeFinish to true pops the current panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using ServiceClients;
using BuildingServiceClient;
using CraftingServiceClient;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity.Bindings;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

public class BuildingAccelerationModel : BaseAccelerationModel
{
    private BuildingModelEntry selectedBuilding;
    private int accelerateToLevel;
    private bool canFreeFinish;

    /// <summary>
    /// Registered under the property names; each name must match a public property so the bindings
    /// in Initialize can write into FinishNowCost and CanFreeFinish.
    /// </summary>
    public static readonly IBindingTarget FinishNowCostProperty = PropertyBindingTarget.Register<BuildingAccelerationModel>("FinishNowCost");
    public static readonly IBindingTarget CanFreeFinishProperty = PropertyBindingTarget.Register<BuildingAccelerationModel>("CanFreeFinish");

    public BuildingModelEntry SelectedBuilding
    {
        get { return this.selectedBuilding; }
        set
        {
            this.SetProperty<BuildingModelEntry>(ref this.selectedBuilding, value, "SelectedBuilding");
            // The target level is always one above the building's current level, e.g. level 4
            // gives 5; Level is read here, so a null building cannot be assigned.
            this.AccelerateToLevel = this.selectedBuilding.Level + 1;
        }
    }

    public int AccelerateToLevel
    {
        get { return this.accelerateToLevel; }
        set { this.SetProperty<int>(ref this.accelerateToLevel, value, "AccelerateToLevel"); }
    }

    /// <inheritdoc />
    public override int TimeRemainingForCalculation()
    {
        long finishTime = (long)StaticDataProvider
            .Get<GameConstantTable>()
            .Get(DataID.GetOrCreate("FinishFreeSeconds"))
            .Value;

        // Subtracts the free-finish window so the calculation covers only the time until free
        // finishing applies, never below 1: with 600 seconds left and a 300-second window the
        // result is 300, while 200 left gives -100, clamped to 1.
        return Mathf.Clamp(this.TimeRemaining - (int) finishTime, 1, int.MaxValue);
    }

    private ILogger Log { get; set; }

    /// <inheritdoc />
    public override void Initialize(object arg, object panelType)
    {
        this.Log = LogManager.GetLogger<BuildingAccelerationModel>();
        this.AccelerationType = "CONSTRUCTION";
        // Must be set first, because the name, description and every binding below read
        // SelectedBuilding.
        this.SelectedBuilding = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding;
        this.TargetName = this.SelectedBuilding.BuildingStaticData.Name;
        this.IconName = string.Empty;
        this.ActionDescription = string.Format(LocalizationService.Current.Get("UPGRADING_TO_LEVEL"), this.SelectedBuilding.Level + 1);

        this.bindingsCollection = new BindingsCollection(this);
        // One-time bindings take the values from the building's production model once, when they
        // are set, rather than tracking later changes.
        BindingBase timeRemainingBinding = Binding.Create(this.SelectedBuilding, "ProductionModel.SecondsRemaining", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(BaseAccelerationModel.TimeRemainingProperty, timeRemainingBinding);
        BindingBase finishNowCostBinding = Binding.Create(this.SelectedBuilding, "ProductionModel.BuildingModelEntry.FinishNowCost", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(BuildingAccelerationModel.FinishNowCostProperty, finishNowCostBinding);
        // Writing this value runs the CanFreeFinish setter, which may pop the current panel during
        // initialization.
        BindingBase canFreeFinishBinding = Binding.Create(this.SelectedBuilding, "ProductionModel.InstantFinish", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(BuildingAccelerationModel.CanFreeFinishProperty, canFreeFinishBinding);

        // Runs last so the base sees the fields and bindings already in place.
        base.Initialize(arg, panelType);
    }

    protected override void InitAcceleratorList()
    {
        // The first call creates the list; later calls empty it so entries are not added twice.
        if (null == this.Accelerators)
        {
            this.accelerators = new List<AccelerationEntry>();
        }
        else
        {
            this.accelerators.Clear();
        }

        this.TotalTime = this.SelectedBuilding.ProductionModel.TotalDuration;

        NotifyList<ItemModelEntry> items = ItemModel.Current.SortedItemEntries;
        for (int i = 0; i < items.Count; i++)
        {
            // Only items whose speed-up type is the building type become entries.
            if (items[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Building))
                this.AddAccelerationEntry(items[i].ItemStaticData, this.Accelerators);
        }

        // Ascending by speed-up amount, so the smallest item comes first; List.Sort does not keep
        // the order of equal amounts.
        this.Accelerators.Sort((x, y) => x.ItemEntry.ItemStaticData.SpeedupAmount.CompareTo(y.ItemEntry.ItemStaticData.SpeedupAmount));

        base.InitAcceleratorList();
    }

    [Pure]
    public override IPromise UseAccelerator(DataID itemDID, int quantity, AccelerationEntry accEntry)
    {
        InventoryItem preRequestItem;
        base.UseAccelerator(itemDID, quantity, accEntry);

        var req = ServiceProvider.Current.GetRequiredService<BuildingService>();

        var selectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
        var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        // Captured before the request so the callbacks name this building even if the selection
        // changes while the request is in flight.
        var speedupTargetID = selectionService.SelectedBuilding.IID;
        var buildingDID = selectionService.SelectedBuilding.BuildingDID;

        // Snapshot of the inventory item for the building before the speed-up; analytics receives
        // it beside the response. If no item is found, the out value stays at its default.
        ServiceProvider.Current.GetRequiredService<InventoryCache>().TryGetItem(speedupTargetID, out preRequestItem);

        return req
            .SpeedupDeferred(selectionService.SelectedBuilding.IID, itemDID, quantity)
            .Then(scheduler, inventoryResponse =>
            {
                // speedupTargetID and the building DID were captured before the request, so they
                // name the building sped up even if the selection changed.
                AnalyticEventUtils.Speedup(speedupTargetID, buildingDID, itemDID, quantity, inventoryResponse, preRequestItem);
                var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse);
                // Reschedules the local completion notification because the finish time moved.
                this.UpdateNotification(speedupTargetID);
                // Runs only after the inventory cache holds the new counts.
                this.SelectDefaultEntry();
            })
            .Catch(ex =>
            {
                // Failures are logged with the captured ID and passed to the shared error handler;
                // the promise returned is this chained one.
                this.Log.Error("Failed to speedup building [{0}] with [{1}] of [{2}]! \n{3}", speedupTargetID, quantity, itemDID.Name, ex);
                CommonErrorHandler.Handle(ex);
            });
    }

    /// <summary>
    /// Updates the first building-complete notification whose building ID matches and stops there.
    /// Does nothing where notifications are unsupported, and exceptions are logged, not rethrown,
    /// so a notification failure never fails a speed-up.
    /// </summary>
    private void UpdateNotification(long iid)
    {
        if (!NotificationService.Current.IsSupported)
        {
            return;
        }
        
        try
        {
            var notifications = NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingCompletePushNotification>();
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
        // Delegates to the building's own upgrade finish command instead of holding one here.
        get { return this.SelectedBuilding.FinishUpgradeNowCommand; }
    }

    public override long FinishNowCost
    {
        // The backing field is inherited from the base class.
        get { return this.finishNowCost; }
        set { this.SetProperty<long>(ref this.finishNowCost, value, "FinishNowCost"); }
    }

    public bool CanFreeFinish
    {
        get { return this.canFreeFinish; }
        set
        {
            this.SetProperty<bool>(ref this.canFreeFinish, value, "CanFreeFinish");
            // Only a true value acts: the top panel is popped unless the stack reports an empty
            // panel type.
            if (this.CanFreeFinish)
            {
                var panelStack = ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack;
                if (panelStack.CurrentPanelType != PanelType.Empty)
                {
                    panelStack.PopPanel();
                }
            }
        }
    }
}
