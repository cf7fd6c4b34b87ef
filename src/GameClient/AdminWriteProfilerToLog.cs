/*
 * Responds to an admin feed event by writing the profiler's table to the "Performance" logger. It
 * resolves a service provider, a profiler and a log manager in that order. If any of them is
 * missing, it logs which one and stops without writing anything.
 */
using System;
using FeedServiceClient;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Logging;

namespace GameClient
{
    [FeedEventData("AdminWriteProfilerToLog")]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    internal class AdminWriteProfilerToLog : FeedEventData
	{
		private static ILogger Log = LogManager.Current.GetLogger<AdminWriteProfilerToLog>();

        [Newtonsoft.Json.JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, AdminWriteProfilerToLog eventData)
        {
            Log.Info("Write profiler to log event received.");

            if (ServiceProvider.Current == null)
            {
                Log.Info("No service provider available. Skipping profiler logging.");
                return;
            }

            // GetService can return null here, so each dependency is checked and a missing one
            // ends the handler with a log line instead of an exception.
            var profiler = ServiceProvider.Current.GetService<IProfiler>();
            if (profiler == null)
            {
                Log.Info("No profiler service registered. Skipping profiler logging.");
                return;
            }

            var logManager = ServiceProvider.Current.GetService<ILogManager>();
            if (logManager == null)
            {
                Log.Info("No log manager registered. Skipping profiler logging.");
                return;
            }

            var performanceLogger = logManager.GetLogger("Performance");
            // Info is passed as a method group, so every line the profiler writes goes to the
            // "Performance" logger at info level.
            profiler.WriteProfilerTableTo(performanceLogger.Info);
        }
	}
}
