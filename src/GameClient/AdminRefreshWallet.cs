/*
 * Handles the admin wallet event by requesting currencies from the item service and forcing the
 * response into the inventory cache. The request is deferred, and the cache update runs through
 * the Unity task scheduler. Any failure is logged and passed on to CommonErrorHandler.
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
    [FeedEventData("AdminRefreshWallet")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminRefreshWallet : FeedEventData
    {

        private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshWallet>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshWallet eventData)
        {
            // The log line says inventory, but only currencies are requested below.
            Log.Info("AdminRefreshWallet event received, requesting inventory refresh.");

            var service = ServiceProvider.Current.GetRequiredService<ItemService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();

            // Currencies come from the same ItemService as the items refresh, through a separate
            // currencies call.
            service.GetCurrenciesDeferred()
                .Then(scheduler,
                    inventoryResponse =>
                    {
                        var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        // Currency data goes into InventoryCache through the same forced update as
                        // the items.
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
