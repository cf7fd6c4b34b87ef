/*
 * Handles three debug feed events: one saves texture information, one deactivates the debug
 * selector, and one uploads named files from the Logs folder under the persistent data path. The
 * upload handler collects the player and session ids once. It then sends the files one after
 * another, starting each only after the previous attempt settles. Any name that resolves outside
 * the Logs folder is skipped.
 */
using FeedServiceClient;
using GameShared;
using Newtonsoft.Json;
using System;
using Turbine;
using Turbine.Assets;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.LogUpload;
using Turbine.Threading.Deferrable;
using Turbine.Unity;


namespace GameClient
{
    [FeedEventData("DebugLogTextureInfo")]
    [JsonObject(MemberSerialization.OptIn)]
    class DebugLogTextureInfo : FeedEventData
    {
        public DebugLogTextureInfo()
        {
        }

        [JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, DebugLogTextureInfo eventData)
        {
            Log.Info("Log texture information event received.");
            TextureUtils.SaveTextureInformation();
        }

        private static ILogger Log = LogManager.Current.GetLogger<DebugLogStyleInfo>();
    }

    [FeedEventData("DebugSelectorDeactivate")]
    [JsonObject(MemberSerialization.OptIn)]
    class DebugSelectorDeactivate : FeedEventData
    {
        public DebugSelectorDeactivate()
        {
        }

        [JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        public static void HandleEvent(object sender, DebugSelectorDeactivate eventData)
        {
            Log.Info("Debug selector deactivate event received.");
            Turbine.Diagnostics.DebugSelector.Deactivate();
        }

        private static ILogger Log = LogManager.Current.GetLogger<DebugSelectorDeactivate>();
    }

    [FeedEventData("DebugUploadLogs")]
    [JsonObject(MemberSerialization.OptIn)]
    class DebugUploadLogs : FeedEventData
    {
        public DebugUploadLogs()
        {
        }

        [JsonProperty("created_at")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("logs")]
        public string[] Logs { get; set; }

        public static void HandleEvent(object sender, DebugUploadLogs eventData)
        {
            Log.Info("Log upload event received.");
            // Without an upload service there is nowhere to send the files, so the event is
            // dropped after the error is logged.
            var logUploadService = ServiceProvider.Current.GetService<ILogUploadService>();
            if (logUploadService == null)
            {
                Log.Error("No log upload service available.");
                return;
            }

            var accountService = ServiceProvider.Current.GetService<IAccountService>();
            // An account with no player id uploads under Guid.Empty.
            var playerId = accountService.PlayerId.HasValue ? accountService.PlayerId.Value : Guid.Empty;

            var unityEnvironment = ServiceProvider.Current.GetService<IUnityEnvironment>();
            if (unityEnvironment == null)
            {
                Log.Error("No unity environment service available.");
                return;
            }

            var roninGame = ServiceProvider.Current.GetService<RoninGame>();
            // The session id is the game's start time in round-trip "O" format, or "(Unknown)"
            // when no RoninGame service is registered.
            var sessionId = roninGame != null ? roninGame.SessionStartTime.ToString("O") : "(Unknown)";

            var persistentDataPath = unityEnvironment.PersistentDataPath;
            var logPath = PathUtils.Combine(persistentDataPath, "Logs");
            // UploadNextLog reads logs[0] without a check, so an absent or empty list must stop
            // here.
            if (eventData.Logs == null || eventData.Logs.Length == 0)
            {
                return;
            }
            UploadNextLog(playerId, sessionId, 0, eventData.Logs, logPath, logUploadService);
        }

        /// <summary>
        /// Uploads one entry and then recurses through the deferred chain, so only one upload runs
        /// at a time. The post-increment means currentLogIndex already points at the next entry
        /// when it is compared with logs.Length.
        /// </summary>
        private static void UploadNextLog(Guid playerId, string sessionId, int currentLogIndex, string[] logs, string logPath, ILogUploadService logUploadService)
        {
            string fullPath = PathUtils.Combine(logPath, logs[currentLogIndex++]);
            // A rejected name is logged, and the chain moves straight on to the next entry.
            if (!IsInsideFolder(logPath, fullPath))
            {
                Log.Error("Log file \"{0}\" is not inside the log folder.", fullPath);
                if (currentLogIndex < logs.Length)
                {
                    UploadNextLog(playerId, sessionId, currentLogIndex, logs, logPath, logUploadService);
                }
                return;
            }
            // Catch comes before the last Then, so a failed upload is logged and the next file is
            // still tried.
            logUploadService.UploadLog(playerId, sessionId, fullPath)
                .Then(() => Log.Info("Uploaded: {0}", fullPath))
                .Catch((Exception exc) => Log.Error("Failed to upload log file \"{0}\": {1}", fullPath, exc))
                .Then(() =>
                {
                    if (currentLogIndex < logs.Length)
                    {
                        UploadNextLog(playerId, sessionId, currentLogIndex, logs, logPath, logUploadService);
                    }
                });
        }

        /// <summary>
        /// Resolves both paths to absolute form, which collapses ".." segments, before doing an
        /// ordinal, case-sensitive prefix test.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // Trimming and then appending one separator stops a sibling folder from matching.
                // With root /data/Logs/, the path /data/Logs2/a.txt fails while /data/Logs/a.txt
                // passes.
                string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;
                // For example, /data/Logs/../secret.txt resolves to /data/secret.txt, which lacks
                // the root prefix.
                string full = System.IO.Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // A path that GetFullPath cannot resolve counts as outside the folder.
                return false;
            }
        }

        private static ILogger Log = LogManager.Current.GetLogger<DebugUploadLogs>();
    }
}
