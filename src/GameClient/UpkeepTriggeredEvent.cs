/*
 * Declares the UpkeepTriggeredEvent feed event, which has no payload. Its handler writes a
 * trace-level log entry and changes no state.
 */
using FeedServiceClient;
using Newtonsoft.Json;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    [FeedEventData("UpkeepTriggeredEvent")]
    [JsonObject(MemberSerialization.OptIn)]
    class UpkeepTriggeredEvent : FeedEventData
    {
        public UpkeepTriggeredEvent()
        { }

        public static void HandleEvent(object sender, UpkeepTriggeredEvent eventData)
        {
            Log.Trace("UpkeepTriggeredEvent event received.");
        }

        private static ILogger Log = LogManager.Current.GetLogger<UpkeepTriggeredEvent>();
    }
}
