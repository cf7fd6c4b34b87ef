/*
 * Defines the HealComplete feed event, which has no payload of its own. Handling it logs that it
 * arrived and expires the army bag entry in the inventory cache.
 */
using FeedServiceClient;
using GameShared;
using Newtonsoft.Json;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    [FeedEventData("HealComplete")]
    [JsonObject(MemberSerialization.OptIn)]
    class HealComplete : FeedEventData
    {
        public HealComplete()
        { }

        public static void HandleEvent(object sender, HealComplete eventData)
        {
            Log.Info("HealComplete event received.");
            
            ServiceProvider.Current.GetRequiredService<InventoryCache>().ExpireBagCache(ReservedDataID.ArmyBag);
        }

        private static ILogger Log = LogManager.Current.GetLogger<HealComplete>();
    }
}
