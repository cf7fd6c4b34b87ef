/*
 * Handles the AdminRefreshBuildings feed event by fetching the buildings inventory from the server
 * and pushing it into the local InventoryCache. The request is deferred. On success, the
 * continuation runs on the Unity task scheduler and marks the update as ServerDidUpdate. On
 * failure, the error is logged and passed to CommonErrorHandler.
 */
using System;
using FeedServiceClient;
using Newtonsoft.Json;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using BuildingServiceClient;
using Turbine;

namespace GameClient
{
    [FeedEventData("AdminRefreshBuildings")]
    [JsonObject(MemberSerialization.OptIn)]
    class AdminRefreshBuildings : FeedEventData
    {
        private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshBuildings>();

        [JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshBuildings eventData)
        {
            Log.Info("AdminRefreshBuildings event received, requesting buildings refresh.");

            BuildingService buildingService = ServiceProvider.Current.GetRequiredService<BuildingService>();
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            // HandleEvent returns as soon as the request is issued. The cache is updated later,
            // when the deferred result arrives, on the scheduler passed to Then.
            buildingService.GetBuildingsDeferred().Then(scheduler, (InventoryResponse inventoryResponse) =>
            {
                InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.ServerDidUpdate);
            })
            .Catch((Exception ex) =>
            {
                Log.Error("Unable to get inventory! Error = [{0}]", ex);
                CommonErrorHandler.Handle(ex);
            });
            
        }
    }
}
