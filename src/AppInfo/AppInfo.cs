/*
 * Exposes static app, language and device facts to the rest of the client. Most values come from
 * Unity's Application and SystemInfo or from an Android app-info provider singleton.
 * DeviceInfo.DeviceName consults Version.IsExternalBuild, which passes BundleIdentifier to
 * AnalyticsConfig.GetAudience.
 */
using System;

namespace AppInfo
{
    public static class Version
    {
        // Editor version for testing.
        public const string c_EditorBuildVersion = "0.0.0.0";
        public const string c_LocalIosBuild = "1.0";

        public static string FullVersionString
        {
            get
            {
                return UnityEngine.Application.version;
            }
        }
        /// <summary>
        /// Returns exactly the same string as FullVersionString; no shortening is applied.
        /// </summary>
        public static string ShortVersionString
        {
            get
            {
                return FullVersionString;
            }
        }

        public static string BundleIdentifier
        {
            get
            {
                return string.Empty;
            }
        }

        public static string DisplayName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True only when GetAudience classifies the BundleIdentifier value as EXTERNAL; nothing is
        /// cached, so it is recomputed on every read.
        /// </summary>
        public static bool IsExternalBuild
        {
            get
            {
                return GameClient.AnalyticsConfig.GetAudience(BundleIdentifier) == GameClient.AnalyticsConfig.Audience.EXTERNAL;
            }
        }

        public static bool IsMinSpec()
        {
            return false; // Android does not have min spec
        }

    }


    public static class Language
    {
        public static string PreferredLanguage
        {
            get { return Turbine.Android.AppInfo.AndroidAppInfoProvider.Instance.PreferredLanguage; }
        }

        public static string PreferredLocale
        {
            get { return Turbine.Android.AppInfo.AndroidAppInfoProvider.Instance.PreferredLocale; }
        }
    }


    public static class OpenFiles
    {
        public static string GetOpenFileList()
        {
            return String.Empty;
        }
    }

    public static class DeviceInfo
    {
        private static string s_cached_device_name = null;

        /// <summary>
        /// Both getters read the provider's current value on each call; nothing is stored here.
        /// </summary>
        public static float GetDeviceVolume()
        {
            return Turbine.Android.AppInfo.AndroidAppInfoProvider.Instance.DeviceVolume;
        }

        public static float GetDeviceBattery()
        {
            return Turbine.Android.AppInfo.AndroidAppInfoProvider.Instance.DeviceBattery;
        }

        public static string DeviceName
        {
            get
            {
                // Cached since unity returns a different value every time we ask.
                if (s_cached_device_name == null)
                {
                    s_cached_device_name = UnityEngine.SystemInfo.deviceName;

                    // The external-build check runs only on the first read, so the stored value,
                    // raw or hashed, stays fixed for the process. A hashed name is Hash( followed
                    // by the upper-case hex of the string's hash code and a closing parenthesis.
                    if (Version.IsExternalBuild)
                        s_cached_device_name =  string.Format("Hash({0})", s_cached_device_name.GetHashCode().ToString("X"));
                }
                return s_cached_device_name;

            }
        }

    }

}
