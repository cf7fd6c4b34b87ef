/*
 * Handles the admin research event by requesting research data from the research service and
 * forcing it into the inventory cache. The request is deferred, and its result is applied on the
 * Unity task scheduler. A failed request is logged and passed to CommonErrorHandler, the same as
 * in the sibling refresh handlers.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Bindings;
using Turbine.Game;
using Turbine.Threading.Deferrable;
using ResearchServiceClient;
using GameShared;

namespace GameClient
{
    [FeedEventData("AdminRefreshResearch")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminRefreshResearch : FeedEventData
    {

        private static ILogger Log = LogManager.Current.GetLogger<AdminRefreshResearch>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminRefreshResearch eventData)
        {
            Log.Info("AdminRefreshResearch event received, requesting research refresh.");

            var service = ServiceProvider.Current.GetRequiredService<ResearchService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();

            // The research service is called through its parameterless GetDeferred, and the result
            // takes the same forced cache update as items and materials.
            service.GetDeferred().Then(scheduler, inventoryResponse =>
            {
                var cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse, InventoryUpdateType.Force);
            })
            .Catch(ex =>
            {
                Log.Error("Unable to get inventory! Error = [{0}]", ex);
                // Errors from the request reach this handler and are logged before being handed to
                // the shared handler.
                CommonErrorHandler.Handle(ex);
            });
        }
    }
}
