// Stands in for the Adjust SDK for Unity (namespace com.adjust.sdk): the Adjust component, AdjustConfig, AdjustEvent,
// the success/failure callback data and the old ResponseData. There is no Adjust server here: started, an Adjust
// component keeps the session callback parameters and the tracked events in memory and sends nothing; no success
// or failure callback ever fires, and there is no advertising id.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public enum AdjustLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        public string appToken { get; private set; }
        public AdjustEnvironment environment { get; private set; }
        public AdjustLogLevel? logLevel { get; private set; }
        public double delayStart { get; private set; }
        public bool eventBufferingEnabled;
        public Action<AdjustEventSuccess> eventSuccessDelegate { get; private set; }
        public Action<AdjustEventFailure> eventFailureDelegate { get; private set; }
        public string sceneName { get; private set; }

        public void setLogLevel(AdjustLogLevel logLevel) { this.logLevel = logLevel; }
        public void setDelayStart(double delayStart) { this.delayStart = delayStart; }

        public void setEventSuccessDelegate(Action<AdjustEventSuccess> eventSuccessDelegate, string sceneName = "Adjust")
        {
            this.eventSuccessDelegate = eventSuccessDelegate;
            this.sceneName = sceneName;
        }

        public void setEventFailureDelegate(Action<AdjustEventFailure> eventFailureDelegate, string sceneName = "Adjust")
        {
            this.eventFailureDelegate = eventFailureDelegate;
            this.sceneName = sceneName;
        }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

        public string eventToken { get; private set; }
        public double? revenue { get; private set; }
        public string currency { get; private set; }

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }
    }

    /// <summary>Data of a tracked event as the Adjust server acknowledged it.</summary>
    public class AdjustEventSuccess
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public string EventToken { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }

        public string GetJsonResponse()
        {
            return JsonText(JsonResponse);
        }

        internal static string JsonText(Dictionary<string, object> json)
        {
            if (json == null)
            {
                return null;
            }
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, object> pair in json)
            {
                pairs.Add("\"" + pair.Key + "\":\"" + pair.Value + "\"");
            }
            return "{" + string.Join(",", pairs) + "}";
        }
    }

    /// <summary>Data of an event the Adjust server refused or could not be reached for.</summary>
    public class AdjustEventFailure
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public string EventToken { get; set; }
        public bool WillRetry { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }

        public string GetJsonResponse()
        {
            return AdjustEventSuccess.JsonText(JsonResponse);
        }
    }

    /// <summary>Response data of the Adjust SDK 3.x/4.0 callback.</summary>
    public class ResponseData
    {
        public string activityKindString { get; set; }
        public bool? success { get; set; }
        public bool? willRetry { get; set; }
        public string error { get; set; }
        public string trackerToken { get; set; }
        public string trackerName { get; set; }
        public string network { get; set; }
        public string campaign { get; set; }
        public string adgroup { get; set; }
        public string creative { get; set; }
    }

    /// <summary>The Adjust component. With startManually set it waits for Adjust.start(config).</summary>
    public class Adjust : MonoBehaviour
    {
        public bool startManually = true;
        public string appToken;
        public AdjustEnvironment environment = AdjustEnvironment.Sandbox;
        public AdjustLogLevel logLevel = AdjustLogLevel.Info;
        public bool eventBuffering = false;

        static AdjustConfig s_Config;
        static bool s_Enabled = true;
        static readonly Dictionary<string, string> s_SessionCallbackParameters = new Dictionary<string, string>();
        static readonly List<AdjustEvent> s_TrackedEvents = new List<AdjustEvent>();

        void Awake()
        {
            if (!startManually)
            {
                AdjustConfig config = new AdjustConfig(appToken, environment);
                config.setLogLevel(logLevel);
                config.eventBufferingEnabled = eventBuffering;
                start(config);
            }
        }

        public static void start(AdjustConfig adjustConfig)
        {
            if (adjustConfig == null)
            {
                Debug.LogError("Adjust: missing config to start.");
                return;
            }
            s_Config = adjustConfig;
        }

        public static bool isEnabled()
        {
            return s_Config != null && s_Enabled;
        }

        public static void setEnabled(bool enabled)
        {
            s_Enabled = enabled;
        }

        /// <summary>Kept for the session; a null value removes nothing and is ignored, as the SDK does.</summary>
        public static void addSessionCallbackParameter(string key, string value)
        {
            if (key == null || value == null)
            {
                return;
            }
            s_SessionCallbackParameters[key] = value;
        }

        /// <summary>Events are kept while the SDK is started and enabled; none is sent.</summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (adjustEvent == null || !isEnabled())
            {
                return;
            }
            s_TrackedEvents.Add(adjustEvent);
        }

        /// <summary>No Google Play services here: the callback never receives an advertising id.</summary>
        public static void getGoogleAdId(Action<string> onDeviceIdsRead)
        {
        }
    }
}
