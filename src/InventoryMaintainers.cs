/*
 * Connects the shared InventoryCache to the backend services that fill it. One maintainer is
 * registered per service, each with a five-minute refresh interval and the Unity task scheduler.
 * Each maintainer pairs a fetch callback with the reserved bag IDs its response covers.
 * Auto-refresh is then switched on bag by bag, and TrapBag, BuildingBagExternal and BuilderBag get
 * no SetAutoRefresh call. ConfigureMaintainers needs InventoryCache and the scheduler already
 * registered with ServiceProvider.
 */
using BoostServiceClient;
using BuildingServiceClient;
using GameShared;
using ItemServiceClient;
using ResearchServiceClient;
using System;
using TroopServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Tasks;

public class InventoryMaintainers
{
    /// <summary>
    /// 300 seconds, i.e. five minutes, shared by every maintainer below.
    /// </summary>
    private static readonly int RefreshIntervalInSeconds = 300;

    public InventoryMaintainers()
    {
    }

    public static void ConfigureMaintainers()
    {
        InventoryCache inventoryCache = ServiceProvider.Current.GetService<InventoryCache>();
        IUnityTaskScheduler scheduler = ServiceProvider.Current.GetService<IUnityTaskScheduler>();
        // Each fetch lambda looks up its service when it is invoked rather than at registration,
        // so the service only has to exist by the time a refresh runs.
        TimeSpan refreshInterval = TimeSpan.FromSeconds(RefreshIntervalInSeconds);

        // Armies maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetService<TroopService>().GetTroopsDeferred()
            , ReservedDataID.ArmyBag, ReservedDataID.TrapBag);
        // ArmyBag alone is switched on here, although TrapBag shares this maintainer.
        inventoryCache.SetAutoRefresh(ReservedDataID.ArmyBag, true);

        // Boost maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetService<BoostService>().GetBoostsDeferred()
            , ReservedDataID.BoostBag);
        inventoryCache.SetAutoRefresh(ReservedDataID.BoostBag, true);

        // Buildings maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetRequiredService<BuildingService>().GetBuildingsDeferred()
            , ReservedDataID.BuildingBagFixed, ReservedDataID.BuildingBagExternal, ReservedDataID.BuilderBag);
        // Of the three building-related bags, only BuildingBagFixed is switched on.
        inventoryCache.SetAutoRefresh(ReservedDataID.BuildingBagFixed, true);

        // Currency maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetService<ItemServiceClient.ItemService>().GetCurrenciesDeferred()
            , ReservedDataID.WalletBag);
        inventoryCache.SetAutoRefresh(ReservedDataID.WalletBag, true);

        // Equipment maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetService<CraftingServiceClient.CraftingService>().GetMaterialsDeferred()
            , ReservedDataID.EquipmentBag, ReservedDataID.MaterialBag);
        // Equipment and materials both come from GetMaterialsDeferred, and both bags are switched
        // on.
        inventoryCache.SetAutoRefresh(ReservedDataID.EquipmentBag, true);
        inventoryCache.SetAutoRefresh(ReservedDataID.MaterialBag, true);

        // Create item maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetService<ItemServiceClient.ItemService>().GetItemsDeferred()
            , ReservedDataID.ItemBag);
        inventoryCache.SetAutoRefresh(ReservedDataID.ItemBag, true);

        // Create Research maintainer
        inventoryCache.RegisterMaintainer(refreshInterval, scheduler
            , () => ServiceProvider.Current.GetService<ResearchService>().GetDeferred()
            , ReservedDataID.ResearchBag);
        inventoryCache.SetAutoRefresh(ReservedDataID.ResearchBag, true);
    }
}
