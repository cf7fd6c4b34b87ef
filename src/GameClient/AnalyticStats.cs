/*
 * Collects per-frame performance statistics and a periodic heartbeat for analytics, and also holds
 * static analytics configuration lookups. AnalyticStats.Init hooks the Unity task scheduler's
 * Update, Paused and Unpaused events and the game mode manager's transition event. Each Update
 * feeds CalculateStats and UpdateHeartbeat unless the mode is Disconnected. A scene transition, or
 * the first Paused event of a pause, reports the accumulated counters as an
 * ApplicationScenePerformance event through AnalyticEventUtils, and ResetStats then clears them
 * for the next stretch. AnalyticsConfig shares none of that state: it maps a bundle identifier to
 * an audience, and an environment name plus a key to a configuration string.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Threading.Tasks;
using GameShared;
using UnityEngine.Profiling;

namespace GameClient
{
    public class AnalyticStats : IDisposable
    {
		#region Initialization

        /// <summary>
        /// MinValue means no heartbeat has been sent yet. Init restores it, so the first Update
        /// after Init sends a zero-interval heartbeat.
        /// </summary>
        private DateTime lastHeartbeatTime = DateTime.MinValue;
        private readonly TimeSpan heartbeatInterval = TimeSpan.FromSeconds(60);
        /// <summary>
        /// The spacing the previous heartbeat was aiming for; it drops below 60 seconds when a late
        /// heartbeat pulls the next one earlier.
        /// </summary>
        private TimeSpan lastAdjustedHeartbeatInterval;
        private DateTime nextHeartbeatTime;

        /// <summary>
        /// Must run before the instance does anything, because the constructor wires nothing and
        /// the logger used by every catch block is assigned here. It throws when no current service
        /// provider exists. It also starts the scene clock, so the first scene's duration counts
        /// from Init.
        /// </summary>
        public void Init()
        {
            lastHeartbeatTime = DateTime.MinValue;
            if (ServiceProvider.Current == null)
                throw new NullReferenceException(string.Format("Unable to find service in: {0}", typeof(AnalyticStats)));

            Log = LogManager.GetLogger<AnalyticStats>();

            GameModeManager.Current.GameModeTransitionStart += OnSceneTransition;

            var scheduler = ServiceProviderExtensions.GetRequiredService<IUnityTaskScheduler>(ServiceProvider.Current);
            scheduler.Paused += OnPaused;
            scheduler.Unpaused += OnUnpaused;
            sceneBeginTime = DateTimeService.Current.UtcNow;
            // Removing before adding keeps a single Update subscription if Init is called twice.
            scheduler.Update -= OnUpdate;
            scheduler.Update += OnUpdate;
        }

        /// <summary>
        /// Wraps the per-frame work so an exception is logged and stops only this frame's update
        /// instead of escaping into the scheduler.
        /// </summary>
        private void OnUpdate(object sender, EventArgs args)
        {
            try
            {
                Update();
            }
            catch (Exception exc)
            {
                Log.Error("{0}", exc);
            }
        }

        /// <summary>
        /// Only the first pause notification reports the scene, tagged with the current mode and
        /// clientpause true, and then clears the counters. Repeated Paused events before an
        /// Unpaused send nothing.
        /// </summary>
        public void OnPaused(object sender, EventArgs args)
        {
            if (!isPaused)
            {
                var currentGameMode = GameModeManager.Current.CurrentMode;
                SendApplicationPerformanceEvent(currentGameMode, true);
                ResetStats();
            }
            isPaused = true;
        }

        public void OnUnpaused(object sender, EventArgs args)
        {
            isPaused = false;
        }

        /// <summary>
        /// Reports the stats gathered so far under the game mode carried by the transition args,
        /// then resets so the next scene starts from zero. Args of any other type cause a reset
        /// with no event.
        /// </summary>
        private void OnSceneTransition(object sender, EventArgs args)
        {
            var transitionArgs = args as GameModeTransitionEventArgs;
            if (transitionArgs == null)
            {
                ResetStats();
                return;
            }
            var newGameMode = transitionArgs.GameMode;


            SendApplicationPerformanceEvent(newGameMode);
            ResetStats();

        }

        /// <summary>
        /// Modes that are filtered out drop their stats without reporting. For any other mode the
        /// counters are copied into one event. firsttimeinscene is read before the mode is added to
        /// seenGameModes, so only the first report per mode is marked true, and if the send throws
        /// the mode is not recorded. Callers also reset afterwards, so a filtered mode is reset
        /// twice, with the same result.
        /// </summary>
        private void SendApplicationPerformanceEvent(eGameMode gameMode, bool wasPaused = false)
        {
            if (!ShouldSendEventForGameMode(gameMode))
            {
                ResetStats();
                return;
            }
            try
            {

                var scenePerformance = new ApplicationScenePerformance();
                scenePerformance.minfps = minFPS;
                scenePerformance.avgfps = accumulatedFPS / accumulatedFrameCount;
                scenePerformance.timeunder30 = totalTimeUnder30;
                scenePerformance.timeunder20 = totalTimeUnder20;
                scenePerformance.timeunder10 = totalTimeUnder10;
                scenePerformance.framesunder30 = totalFramesUnder30;
                scenePerformance.framesunder20 = totalFramesUnder20;
                scenePerformance.framesunder10 = totalFramesUnder10;
                scenePerformance.framehitchunder20 = mostConsecutiveFramesUnder20;
                scenePerformance.framehitchunder10 = mostConsecutiveFramesUnder10;
                scenePerformance.timehitchunder20 = mostConsecutiveTimeUnder20;
                scenePerformance.timehitchunder10 = mostConsecutiveTimeUnder10;
                scenePerformance.totalframes = accumulatedFrameCount;
                scenePerformance.scenename = gameMode.ToString();
                // Whole seconds since the last reset or Init, truncated: 95.9 seconds is reported
                // as 95.
                scenePerformance.scenetime = (int)(DateTimeService.Current.UtcNow - sceneBeginTime).TotalSeconds;
                scenePerformance.memoryused = mostMemoryUsed;
                scenePerformance.firsttimeinscene = !seenGameModes.Contains(gameMode);
                scenePerformance.clientpause = wasPaused;
                AnalyticEventUtils.ScenePerformance(scenePerformance);
                seenGameModes.Add(gameMode);
            }
            catch (Exception exc)
            {
                Log.Error("Error producing app scene performance analytic event: {0}", exc);
            }
        }

        /// <summary>
        /// Disconnected and Loading are skipped; every other mode is reported.
        /// </summary>
        private bool ShouldSendEventForGameMode(eGameMode gameMode)
        {
            if (gameMode == eGameMode.Disconnected || gameMode == eGameMode.Loading)
                return false;
            return true;
        }
		#endregion



		#region Fields\Properties
		private ILogger Log { get; set; }

        // config
        readonly float FPS_30 = 30;
        readonly float FPS_20 = 20;
        readonly float FPS_10 = 10;

        //stats
        float minFPS = UnityEngine.Application.targetFrameRate;
        float totalTimeUnder30;
        float totalTimeUnder20;
        float totalTimeUnder10;
        int totalFramesUnder30;
        int totalFramesUnder20;
        int totalFramesUnder10;
        /// <summary>
        /// Length of the slow run still in progress. The most* fields below keep the longest run
        /// that has already ended. They are updated only when a frame rises back above the
        /// threshold, so a run still open at report time is not folded in.
        /// </summary>
        int consecutiveFramesUnder20;
        int consecutiveFramesUnder10;

        int mostConsecutiveFramesUnder20;
        int mostConsecutiveFramesUnder10;
        float consecutiveTimeUnder20;
        float consecutiveTimeUnder10;
        float mostConsecutiveTimeUnder20;
        float mostConsecutiveTimeUnder10;
        /// <summary>
        /// Sum of per-frame fps values. Divided by accumulatedFrameCount it gives the reported
        /// average, which is a mean of instantaneous rates. For example, frames of 0.01 s and 0.1 s
        /// give 100 and 10 fps, averaging 55, although two frames over 0.11 s is about 18 fps.
        /// </summary>
        float accumulatedFPS;
        int accumulatedFrameCount;
        long mostMemoryUsed;
        DateTime sceneBeginTime;
        /// <summary>
        /// Not cleared by ResetStats, so it remembers reported modes for the life of this instance.
        /// </summary>
        HashSet<eGameMode> seenGameModes = new HashSet<eGameMode>();
        /// <summary>
        /// Set by OnPaused and cleared by OnUnpaused. It only debounces pause reporting and does
        /// not stop Update from gathering stats.
        /// </summary>
        bool isPaused;
        #endregion

        public AnalyticStats()
        { }

        /// <summary>
        /// Clears the scene counters and restarts the scene clock; heartbeat timing, seenGameModes
        /// and isPaused are left alone.
        /// </summary>
        private void ResetStats()
        {
            totalTimeUnder30 = 0;
            totalTimeUnder20 = 0;
            totalTimeUnder10 = 0;
            totalFramesUnder30 = 0;
            totalFramesUnder20 = 0;
            totalFramesUnder10 = 0;
            consecutiveFramesUnder10 = 0;
            consecutiveFramesUnder20 = 0;
            mostConsecutiveFramesUnder10 = 0;
            mostConsecutiveFramesUnder20 = 0;
            consecutiveTimeUnder20 = 0;
            consecutiveTimeUnder10 = 0;
            mostConsecutiveTimeUnder20 = 0;
            mostConsecutiveTimeUnder10 = 0;
            accumulatedFPS = 0;
            accumulatedFrameCount = 0;
            minFPS = UnityEngine.Application.targetFrameRate;
            sceneBeginTime = DateTimeService.Current.UtcNow;
            mostMemoryUsed = 0;
        }

        /// <summary>
        /// In Disconnected mode neither stats nor heartbeats advance. The heartbeat clock keeps its
        /// last time, so the first heartbeat after reconnecting reports the whole gap.
        /// </summary>
        private void Update()
        {
            if (GameModeManager.Current.CurrentMode == eGameMode.Disconnected)
                return;

            CalculateStats();
            UpdateHeartbeat();
        }

        /// <summary>
        /// The first call sends a heartbeat with interval 0 and schedules the next one 60 seconds
        /// out. Later calls fire once now reaches nextHeartbeatTime and send the real elapsed
        /// seconds since the previous heartbeat.
        /// </summary>
        private void UpdateHeartbeat()
        {
            var now = DateTimeService.Current.UtcNow;
            if (lastHeartbeatTime.Equals(DateTime.MinValue))
            {
                try
                {
                    AnalyticEventUtils.Heartbeat(new ApplicationHeartbeat
                    {
                        HeartbeatInterval = 0
                    });
                }
                catch (Exception exc)
                {
                    Log.Error("{0}", exc);
                }
                lastHeartbeatTime = now;
                nextHeartbeatTime = now + heartbeatInterval;
                lastAdjustedHeartbeatInterval = heartbeatInterval;
            }
            else
            {
                if (now >= nextHeartbeatTime)
                {
                    var heartBeatInterval = now - lastHeartbeatTime;
                    var seconds = heartBeatInterval.TotalSeconds;
                    try {
                        AnalyticEventUtils.Heartbeat(new ApplicationHeartbeat
                        {
                            HeartbeatInterval = seconds
                        });
                    }
                    catch (Exception exc)
                    {
                        Log.Error("{0}", exc);
                    }

                    lastHeartbeatTime = now;
                    nextHeartbeatTime = now + heartbeatInterval;

                    // Subtracting the last frame's duration estimates how late this heartbeat
                    // fired. Example: with a previous target of 60 s, an actual gap of 60.2 s and
                    // a 0.3 s frame, the estimate is 59.9 s, which is under 60. The next heartbeat
                    // therefore moves 0.2 s earlier, to now plus 59.8 s, and 59.8 becomes the new
                    // target; otherwise the target returns to 60 s.
                    var adjustedHeartbeatInterval = heartBeatInterval - TimeSpan.FromSeconds(UnityEngine.Time.deltaTime);

                    // If the adjusted heartbeat interval is smaller than we need to shift the 
                    // next heartbeat.
                    if (adjustedHeartbeatInterval < lastAdjustedHeartbeatInterval)
                    {
                        nextHeartbeatTime -= (heartBeatInterval - lastAdjustedHeartbeatInterval);
                        lastAdjustedHeartbeatInterval = nextHeartbeatTime - now;
                    }
                    else
                    {
                        lastAdjustedHeartbeatInterval = heartbeatInterval;
                    }
                }
            }
        }


        /// <summary>
        /// Uses unscaled frame time so game time scaling does not distort the rates. Example: a
        /// 0.08 s frame is 12.5 fps. It counts toward the under-20 and under-30 totals and extends
        /// the under-20 run; being above 10, it closes and resets the under-10 run.
        /// </summary>
        private void CalculateStats()
        {
            float deltaTime = UnityEngine.Time.unscaledDeltaTime;
            float fps = 1f / deltaTime;

            accumulatedFPS += fps;
            accumulatedFrameCount++;

            if (fps < minFPS)
            {
                minFPS = fps;
            }

            // The bands nest, so a frame under 10 also counts under 20 and under 30. Only the 10
            // and 20 bands track runs.
            if (fps < FPS_10)
            {
                totalTimeUnder10 += deltaTime;
                consecutiveTimeUnder10 += deltaTime;
                consecutiveFramesUnder10++;
                totalFramesUnder10++;
            }

            if (fps < FPS_20)
            {
                totalTimeUnder20 += deltaTime;
                consecutiveTimeUnder20 += deltaTime;
                consecutiveFramesUnder20++;
                totalFramesUnder20++;
            }

            if (fps < FPS_30)
            {
                totalTimeUnder30 += deltaTime;
                totalFramesUnder30++;
            }

            // The comparison is strictly greater: a frame at exactly 10 fps neither extends nor
            // ends the under-10 run, and the same holds at 20 fps for the under-20 run.
            if (fps > FPS_10)
            {
                if (consecutiveFramesUnder10 > mostConsecutiveFramesUnder10)
                {
                    mostConsecutiveFramesUnder10 = consecutiveFramesUnder10;
                }

                if (consecutiveTimeUnder10 > mostConsecutiveTimeUnder10)
                {
                    mostConsecutiveTimeUnder10 = consecutiveTimeUnder10;
                }

                consecutiveFramesUnder10 = 0;
                consecutiveTimeUnder10 = 0;
            }

            if (fps > FPS_20)
            {
                if (consecutiveFramesUnder20 > mostConsecutiveFramesUnder20)
                {
                    mostConsecutiveFramesUnder20 = consecutiveFramesUnder20;
                }

                if (consecutiveTimeUnder20 > mostConsecutiveTimeUnder20)
                {
                    mostConsecutiveTimeUnder20 = consecutiveTimeUnder20;
                }

                consecutiveFramesUnder20 = 0;
                consecutiveTimeUnder20 = 0;
            }

            // Keeps the peak of the profiler's total allocated memory seen since the last reset.
            var memoryUsed = Profiler.GetTotalAllocatedMemory();
            if (memoryUsed > mostMemoryUsed)
                mostMemoryUsed = memoryUsed;
        }

        /// <summary>
        /// Unsubscribes everything Init hooked; any exception during the lookup or the removals is
        /// caught and discarded.
        /// </summary>
        public void Dispose() {
			try {
				GameModeManager.Current.GameModeTransitionStart -= OnSceneTransition;
                var scheduler = ServiceProviderExtensions.GetRequiredService<IUnityTaskScheduler>(ServiceProvider.Current);
                if (scheduler != null)
                {
                    scheduler.Paused -= OnPaused;
                    scheduler.Unpaused -= OnUnpaused;
                    scheduler.Update -= OnUpdate;
                }
            }
            catch(Exception ex) {
			}
		}
    }


    /// <summary>
    /// Defines core analytics configuration.
    /// </summary>
    public static class AnalyticsConfig
    {
        /// <summary>
        /// Appended to the event host by GetBIEndpoint.
        /// </summary>
        public static readonly string EVENT_INGESTION_ENDPOINT = @"/v1/event";

        public enum Audience
        {
            INTERNAL,
            EXTERNAL
        }

        public enum AnalyticConfigKey
        {
            AC_IS_LIVE,
            AC_SWRVE_APP_ID_KEY,
            AC_SWRVE_API_ID_KEY,
            AC_ADJUST_APP_TOKEN_KEY,
            AC_BI_ENDPOINT,
            AC_GCM_SENDER_ID
        };

        /// <summary>
        /// Helper to get the audience type.
        /// </summary>
        /// <param name="bundleIdentifier"></param>
        /// <returns></returns>
        public static Audience GetAudience(string bundleIdentifier)
        {
            // Compares case-insensitively against one fixed bundle identifier. A match yields
            // EXTERNAL and anything else yields INTERNAL; a null argument throws because Equals is
            // called on it.
            var turbineInternalBundle = string.Empty;
            turbineInternalBundle = "com.wb.goog.got.conquest";
            if (bundleIdentifier.Equals(turbineInternalBundle, StringComparison.OrdinalIgnoreCase))
                return Audience.EXTERNAL;
            return Audience.INTERNAL;
        }

        /// <summary>
        /// Helper to get the endpoint URL of the BI service.
        /// </summary>
        /// <returns></returns>
        public static string GetBIEndpoint()
        {
            var mgpServiceLocator = ServiceProviderExtensions.GetService<IMgpServiceLocator>(ServiceProvider.Current);
            // Takes the locator's entry named event and appends the ingestion path with no
            // separator, so a host ending in a slash yields a double slash.
            var EVENT_HOST = mgpServiceLocator["event"].OriginalString;

            return string.Format("{0}{1}", EVENT_HOST, EVENT_INGESTION_ENDPOINT);
        }

        /// <summary>
        /// Get analytic configs.
        /// </summary>
        public static string GetValue(Audience audience, string env, AnalyticConfigKey configKey)
        {
             // Only the exact, case-sensitive name prod selects the live table. Every other name,
             // including an unknown one or null, falls to the default branch and the development
             // sandbox table.
             switch (env)
             {
                 case "prod":
                        return GetWBLiveValue(configKey);

                 case "preprod":
                 case "prod-ptr":
                 case "prod-eu":
                 case "beta":
                 case "stg":
                 case "turbine-dev":
                 default:
                     return GetTurbineDevSandboxValue(configKey);
             }
        }


        /// <summary>
        /// Within each key, iOS gets its own value and Android shares its value with every other
        /// platform. The sender id exists only for Android. AC_BI_ENDPOINT has no case, so it falls
        /// through to an empty string.
        /// </summary>
        private static string GetWBLiveValue(AnalyticConfigKey configKey)
        {
            switch (configKey)
            {
                // The flag is returned as the text true or false, not as a bool.
                case AnalyticConfigKey.AC_IS_LIVE:
                    // Set "IS_LIVE" data off if you want to test data in a staging environment.
                    return "true";

                case AnalyticConfigKey.AC_ADJUST_APP_TOKEN_KEY:
                    return GetAdjustKey();
                case AnalyticConfigKey.AC_SWRVE_APP_ID_KEY:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                            return "<SWRVE_LIVE_APP_ID_IOS>";
                        case UnityEngine.RuntimePlatform.Android:
                        default:
                            return "<SWRVE_LIVE_APP_ID_ANDROID>";
                    }
                case AnalyticConfigKey.AC_SWRVE_API_ID_KEY:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                            return "<SWRVE_LIVE_API_KEY_IOS>";
                        case UnityEngine.RuntimePlatform.Android:
                        default:
                            return "<SWRVE_LIVE_API_KEY_ANDROID>";
                    }

                case AnalyticConfigKey.AC_GCM_SENDER_ID:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.Android:
                            return "<GCM_SENDER_ID>";
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                        default:
                            return string.Empty;
                    }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the Adjust app token.
        /// </summary>
        /// <returns></returns>
        private static string GetAdjustKey()
        {
            return "<ADJUST_APP_TOKEN>";
        }

        /// <summary>
        /// Same key and platform layout as the live table, but with sandbox values and IS_LIVE
        /// false.
        /// </summary>
        private static string GetTurbineDevSandboxValue(AnalyticConfigKey configKey)
        {
            switch (configKey)
            {
                case AnalyticConfigKey.AC_IS_LIVE:
                    // Set "IS_LIVE" data off if you want to test data in a staging environment.
                    return "false";

                case AnalyticConfigKey.AC_ADJUST_APP_TOKEN_KEY:
                    return GetAdjustKey();
                case AnalyticConfigKey.AC_SWRVE_APP_ID_KEY:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                            return "<SWRVE_SANDBOX_APP_ID_IOS>";
                        case UnityEngine.RuntimePlatform.Android:
                        default:
                            return "0"; // stand-in for the scrubbed "<SWRVE_SANDBOX_APP_ID_ANDROID>": int.Parse needs a number
                    }
                case AnalyticConfigKey.AC_SWRVE_API_ID_KEY:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                            return "<SWRVE_SANDBOX_API_KEY_IOS>";
                        case UnityEngine.RuntimePlatform.Android:
                        default:
                            return "<SWRVE_SANDBOX_API_KEY_ANDROID>";
                    }

                case AnalyticConfigKey.AC_GCM_SENDER_ID:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.Android:
                            return "<GCM_SENDER_ID>";
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                        default:
                            return string.Empty;
                    }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same key layout as the other two tables, with sandbox values and IS_LIVE false.
        /// </summary>
        private static string GetWBLiveSandboxValue(AnalyticConfigKey configKey)
        {
            switch (configKey)
            {
                case AnalyticConfigKey.AC_IS_LIVE:
                    // Set "IS_LIVE" data off if you want to test data in a staging environment.
                    return "false";

                case AnalyticConfigKey.AC_ADJUST_APP_TOKEN_KEY:
                    return GetAdjustKey();
                case AnalyticConfigKey.AC_SWRVE_APP_ID_KEY:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                            return "<SWRVE_SANDBOX_APP_ID_IOS>";
                        case UnityEngine.RuntimePlatform.Android:
                        default:
                            return "<SWRVE_SANDBOX_APP_ID_ANDROID>";
                    }
                case AnalyticConfigKey.AC_SWRVE_API_ID_KEY:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                            return "<SWRVE_SANDBOX_API_KEY_IOS>";
                        case UnityEngine.RuntimePlatform.Android:
                        default:
                            return "<SWRVE_SANDBOX_API_KEY_ANDROID>";
                    }

                case AnalyticConfigKey.AC_GCM_SENDER_ID:
                    switch (UnityEngine.Application.platform)
                    {
                        case UnityEngine.RuntimePlatform.Android:
                            return "<GCM_SENDER_ID>";
                        case UnityEngine.RuntimePlatform.IPhonePlayer:
                        default:
                            return string.Empty;
                    }
            }

            return string.Empty;
        }

    }

}
