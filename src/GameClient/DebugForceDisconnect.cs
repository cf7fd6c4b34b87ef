/*
 * Disconnects the running game when the feed sends this event, passing the event's reason or a
 * default one.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Game;

namespace GameClient
{
    [FeedEventData("DebugForceDisconnect")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class DebugForceDisconnect : FeedEventData
    {
        private static ILogger Log = LogManager.Current.GetLogger<DebugForceDisconnect>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        [Newtonsoft.Json.JsonProperty("reason")]
        public string Reason { get; set; }

        public static void HandleEvent(object sender, DebugForceDisconnect eventData)
        {
            var services = ServiceProvider.Current;
            // If there is no service provider or no game, the handler returns silently without
            // logging.
            if (services == null) return;

            var game = services.GetService<RoninGame>();
            if (game == null) return;

            Log.Info("Forcing disconnect.");
            // A null or empty reason, such as a payload without a "reason" field, becomes "Feed
            // requested.".
            game.Disconnect(reason: (string.IsNullOrEmpty(eventData.Reason) ? "Feed requested." : eventData.Reason));
        }
    }
}
