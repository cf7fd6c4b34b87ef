/*
 * Handles an admin feed event that resets the profiler service. HandleEvent looks up the current
 * service provider and its profiler, and stops with an info log if either one is missing.
 * Otherwise it resets the profiler, then writes a blank line and a timestamped marker to the
 * "Performance" logger.
 */
using FeedServiceClient;
using GameShared;
using System;
using UnityEngine;
using Newtonsoft.Json;

namespace GameClient
{
    [FeedEventData("AdminClearProfiler")]
    [JsonObject(MemberSerialization.OptIn)]
    class AdminClearProfiler : FeedEventData
    {
        private static Turbine.Logging.ILogger Log = Turbine.Logging.ILogManagerExtensions.GetLogger<AdminClearProfiler>(Turbine.Logging.LogManager.Current);

        [JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminClearProfiler eventData)
        {
            Log.Info("Clear profiler event received.");

            if (Turbine.ServiceProvider.Current == null)
            {
                Log.Info("No service provider available. Skipping profiler clear.");
                return;
            }

            Turbine.Diagnostics.IProfiler profiler = Turbine.ServiceProviderExtensions.GetService< Turbine.Diagnostics.IProfiler >(Turbine.ServiceProvider.Current);
            
            if ( profiler == null )
            {
                Log.Info("No profiler service registered. Skipping profiler clear.");
                return;
            }
                
            profiler.Reset();

            // The reset has already happened by this point, so a missing log manager only skips
            // the marker and does not undo the clear.
            Turbine.Logging.ILogManager logManager = Turbine.ServiceProviderExtensions.GetService< Turbine.Logging.ILogManager >(Turbine.ServiceProvider.Current);
            if(logManager != null)
            {
                Turbine.Logging.ILogger logger = logManager.GetLogger("Performance");
                logger.Info(String.Empty);
                logger.Info("Profiler data cleared at {0}.\n\n", DateTime.Now);
            }
        }
    }
}
