/*
 * Handles the admin items event by asking the item service for a fresh item list and forcing that
 * response into the inventory cache. The request is asynchronous. The cache update runs as a
 * continuation handed to the Unity task scheduler, and any failure is logged and passed to the
 * common error handler.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Bindings;
using Turbine.Game;
using Turbine.Threading.Deferrable;
using ItemServiceClient;
using GameShared;

namespace GameClient
{
    [FeedEventData("AdminRefreshItems")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminRefreshItems : FeedEventData
    {

        private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshItems>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshItems eventData)
        {
            Log.Info("AdminRefreshItems event received, requesting items refresh.");

            var service = ServiceProvider.Current.GetRequiredService<ItemService>();
            // The scheduler is passed to Then so that the cache update goes through it instead of
            // running wherever the response completes.
            var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();

            service.GetItemsDeferred()
                .Then(scheduler, 
                    inventoryResponse =>
                    {
                        // The cache is looked up when the response arrives, not when the request
                        // is sent, and Force is passed as the update type.
                        var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        cache.UpdateInventory(inventoryResponse, InventoryUpdateType.Force);
                    })
                .Catch(exc =>
                {
                    Log.Error("Unable to get inventory! Error = [{0}]", exc);
                    CommonErrorHandler.Handle(exc);
                });
        }
    }
}
