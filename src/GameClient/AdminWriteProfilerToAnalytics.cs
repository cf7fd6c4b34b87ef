/*
 * Responds to an admin feed event by sending profiler data to analytics, tagged "feed_request" and
 * narrowed by the event's filter. Before sending, it checks that a service provider exists and
 * that a profiler is registered. If either is missing, it logs that the write was skipped and
 * returns.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Logging;

namespace GameClient
{
    [FeedEventData("AdminWriteProfilerToAnalytics")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminWriteProfilerToAnalytics : FeedEventData
    {
        private static ILogger Log = LogManager.Current.GetLogger<AdminWriteProfilerToAnalytics>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        [Newtonsoft.Json.JsonProperty("filter")]
        public string Filter { get; set; }

        public static void HandleEvent(object sender, AdminWriteProfilerToAnalytics eventData)
        {
            Log.Info("Write profiler to analytics event received.");

            if (ServiceProvider.Current == null)
            {
                Log.Info("No service provider available. Skipping profiler write to analytics.");
                return;
            }

            // The profiler is fetched only to check that it exists; SendProfilerData is not given
            // it.
            var profiler = ServiceProvider.Current.GetService<IProfiler>();
            if (profiler == null)
            {
                Log.Info("No profiler service registered. Skipping profiler write to analytics.");
                return;
            }

            // Filter stays null when the payload has no "filter" field, and it is passed on as is.
            AnalyticEventUtils.SendProfilerData("feed_request", eventData.Filter);
        }
    }
}
