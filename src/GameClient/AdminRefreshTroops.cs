/*
 * Handles the admin troops event by fetching the troop list from the troop service and forcing it
 * into the inventory cache. The fetch is deferred, and the cache update runs as a continuation on
 * the Unity task scheduler. Failures are logged with the shared inventory message and then passed
 * to CommonErrorHandler.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Bindings;
using Turbine.Game;
using Turbine.Threading.Deferrable;
using TroopServiceClient;
using GameShared;

namespace GameClient
{
    [FeedEventData("AdminRefreshTroops")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminRefreshTroops : FeedEventData
	{

		private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshTroops>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshTroops eventData)
        {
            Log.Info("AdminRefreshTroops event received, requesting troops refresh.");

            var service = ServiceProvider.Current.GetRequiredService<TroopService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();

            // Troops use their own service, but like every refresh handler here the response goes
            // into InventoryCache rather than a troop-specific store.
            service.GetTroopsDeferred()
                .Then(scheduler,
                    inventoryResponse =>
                    {
                        var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        // Force is passed as the update type, the same as for the other refresh
                        // events.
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
