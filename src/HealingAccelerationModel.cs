/*
 * Runs the speed-up panel for healing. Display strings are fixed, and the finish-now command comes
 * from the healing model of the highest-level medic tent, while remaining time and cost are bound
 * once from the building in the selection service. InitAcceleratorList collects healing-type
 * speed-up items, smallest first. UseAccelerator sends only the item and quantity to the healing
 * service, then applies the healing result to the healing model and its inventory part to the
 * inventory cache; no notification is rescheduled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using GameClient;
using GameShared;
using HealingServiceClient;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

public class HealingAccelerationModel : BaseAccelerationModel
{
    private BuildingModelEntry tentEntry;
    private BuildingHealingModel healingModel;

    public static readonly IBindingTarget FinishNowCostProperty = PropertyBindingTarget.Register<HealingAccelerationModel>("FinishNowCost");

    /// <inheritdoc />
    public override void Initialize(object arg, object panelType)
    {
        this.AccelerationType = "HEALING";
        this.TargetName = "HEALINGTENT_HEALING";
        this.IconName = "icon_healing.png";
        this.ActionDescription = string.Empty;

        // The finish command uses the highest-level medic tent found by building data ID, not the
        // selected building.
        this.tentEntry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.MedicTent);
        this.healingModel = tentEntry.HealingModel;
			
        this.bindingsCollection = new BindingsCollection(this);
        // Time and cost are bound from the selected building's healing model, a different source
        // from the tent above.
        BindingBase timeRemainingBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding, "HealingModel.SecondsRemaining", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(BaseAccelerationModel.TimeRemainingProperty, timeRemainingBinding);

        BindingBase finishNowCostBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding, "FinishNowCost", BindingMode.OneTime, null);
        this.bindingsCollection.SetBinding(HealingAccelerationModel.FinishNowCostProperty, finishNowCostBinding);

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

        // Total duration is read from the selected building as well.
        this.TotalTime = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.HealingModel.TotalDuration;

        NotifyList<ItemModelEntry> items = ItemModel.Current.SortedItemEntries;
        for (int i = 0; i < items.Count; i++)
        {
            // Only healing-type speed-up items become entries.
            if (items[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Healing))
                this.AddAccelerationEntry(items[i].ItemStaticData, this.Accelerators);
        }


        this.Accelerators.Sort((x, y) => x.ItemEntry.ItemStaticData.SpeedupAmount.CompareTo(y.ItemEntry.ItemStaticData.SpeedupAmount));

        base.InitAcceleratorList();
    }

    [Pure]
    public override IPromise UseAccelerator(DataID itemDID, int quantity, AccelerationEntry accEntry)
    {
        base.UseAccelerator(itemDID, quantity, accEntry);

        var req = ServiceProvider.Current.GetRequiredService<HealingService>();
        var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        // The request carries no target ID, only the item and quantity.
        return req.SpeedupDeferred(itemDID, quantity)
            .Then(scheduler, healingResponse =>
            {
                // The healing response carries the inventory changes alongside the healing result.
                var inventoryResponse = healingResponse.InventoryResult;

                AnalyticEventUtils.SpeedupHealing(healingResponse.HealingTransactionID, itemDID, quantity, healingResponse);

                // The healing model is updated from the response before the inventory cache.
                ServiceProvider.Current.GetRequiredService<HealingModel>().UpdateFromCache(healingResponse);
                var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse);
            })
            .Catch(exc =>
            {
                // No logger is kept here, so one is fetched only when a failure is logged.
                LogManager.GetLogger<HealingAccelerationModel>().Error("Failed to speedup healing with [{0}] of [{1}]! \n{2}", quantity, itemDID.Name, exc);
                GameClient.CommonErrorHandler.Handle(exc);
            });
    }

    public override ICommand FinishNowCommand
    {
        // Comes from the tent's healing model stored in Initialize.
        get { return this.healingModel.FinishHealNowCommand; }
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
