/*
 * Handles the admin paper doll event by fetching the paper doll from the crafting service and
 * forcing it into the inventory cache. The call is deferred, and the cache update is chained onto
 * it through the Unity task scheduler. Errors take the same path as the other refresh handlers: an
 * error log line, then CommonErrorHandler.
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
    [FeedEventData("AdminRefreshPaperDoll")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminRefreshPaperDoll : FeedEventData
    {

        private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshPaperDoll>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshPaperDoll eventData)
        {
            Log.Info("AdminRefreshPaperDoll event received, requesting paperdoll refresh.");

            // The paper doll request goes through the crafting service, the same service the
            // materials refresh uses, even though this is a separate event.
            var service = ServiceProvider.Current.GetRequiredService<CraftingService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();

            service.GetPaperDollDeferred()
                .Then(scheduler,
                    inventoryResponse =>
                    {
                        // The cache is resolved inside the continuation, so it is looked up only
                        // once the paper doll response has arrived.
                        var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        cache.UpdateInventory(inventoryResponse, InventoryUpdateType.Force);
                    })
                .Catch(exc =>
                {
                    Log.Error("Unable to get inventory! Error = [{0}]", exc);
                    // The log text names inventory rather than the paper doll, so paper doll
                    // failures appear under the shared inventory message.
                    CommonErrorHandler.Handle(exc);
                });
        }
    }
}
