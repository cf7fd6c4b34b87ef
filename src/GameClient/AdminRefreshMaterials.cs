/*
 * Handles the admin materials event by requesting the current materials from the crafting service
 * and forcing the response into the shared inventory cache. The request runs asynchronously, and
 * the cache update is a continuation on the Unity task scheduler. A failed request is logged under
 * the generic inventory message and then passed to CommonErrorHandler.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Bindings;
using Turbine.Game;
using Turbine.Threading.Deferrable;
using ItemServiceClient;
using CraftingServiceClient;
using GameShared;

namespace GameClient
{
    [FeedEventData("AdminRefreshMaterials")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminRefreshMaterials : FeedEventData
    {

        private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshMaterials>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshMaterials eventData)
        {
            Log.Info("AdminRefreshMaterials event received, requesting materials refresh.");

            // Materials come from the crafting service rather than the item service, but the
            // result still lands in the same InventoryCache with a forced update.
            var service = ServiceProvider.Current.GetRequiredService<CraftingService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();

            service.GetMaterialsDeferred()
                .Then(scheduler,
                    inventoryResponse =>
                    {
                        var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        // Force is used here just as in the other admin refresh handlers, so the
                        // fetched materials go into the cache through the same update path.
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
