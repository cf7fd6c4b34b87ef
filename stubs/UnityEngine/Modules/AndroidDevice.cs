// Stands in for the Android device's Java side that the game calls through AndroidJavaClass/AndroidJavaObject: the
// platform classes (android.os.Environment: no external storage mounted) and the game's own Java plugin classes
// (com.turbine.io.FileUtils: reads files, a path inside the APK is read from the StreamingAssets folder;
// com.turbine.appinfo.AppInfoProvider: constant answers of one English (US) device). A class not listed here throws
// AndroidJavaException, as before. Application.platform stays what the player set: this is no Android build.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>The Java classes of the stand-in device: static methods by name, and instance methods of objects
    /// made with <c>new AndroidJavaObject(className)</c>.</summary>
    internal static class AndroidDevice
    {
        internal sealed class JavaClass
        {
            public readonly Dictionary<string, Func<object[], object>> Static = new Dictionary<string, Func<object[], object>>();
            public readonly Dictionary<string, Func<object[], object>> Instance = new Dictionary<string, Func<object[], object>>();
        }

        static readonly Dictionary<string, JavaClass> s_Classes = new Dictionary<string, JavaClass>
        {
            ["android.os.Environment"] = new JavaClass { Static = { ["getExternalStorageState"] = a => "unmounted" } },
            ["com.turbine.io.FileUtils"] = new JavaClass
            {
                Static = { ["readFile"] = a => ReadFile((string)a[0]), ["getLastError"] = a => s_LastError },
            },
            ["com.turbine.appinfo.AppInfoProvider"] = new JavaClass
            {
                Instance =
                {
                    ["GetBundleID"] = a => Application.identifier,
                    ["GetPreferredLanguage"] = a => "en",
                    ["GetPreferredLocale"] = a => "US",
                    ["GetDeviceVolume"] = a => 7,
                    ["GetDeviceBattery"] = a => 1f,
                    ["GetDeviceName"] = a => SystemInfo.deviceName,
                    ["GetAPIVersion"] = a => 28,
                },
            },
        };

        [ThreadStatic] static string s_LastError;

        /// <summary>FileUtils.readFile: the file's bytes, or null with getLastError set. An APK path
        /// (<c>jar:file://…apk!/assets/x</c>) names StreamingAssets/x.</summary>
        static byte[] ReadFile(string path)
        {
            s_LastError = null;
            try
            {
                int inApk = path.IndexOf("!/assets/", StringComparison.Ordinal);
                if (inApk >= 0) path = Path.Combine(Application.streamingAssetsPath, path.Substring(inApk + "!/assets/".Length));
                else if (path.StartsWith("file://", StringComparison.Ordinal)) path = new Uri(path).LocalPath;
                return File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                s_LastError = e.Message;
                return null;
            }
        }

        internal static Func<object[], object> Find(string className, string member, bool isStatic)
        {
            if (className != null && s_Classes.TryGetValue(className, out var c) && (isStatic ? c.Static : c.Instance).TryGetValue(member, out var f)) return f;
            throw AndroidJavaObject.NoJava(className + "." + member);
        }

        internal static void New(string className)
        {
            if (className == null || !s_Classes.ContainsKey(className)) throw AndroidJavaObject.NoJava(className + " constructor");
        }
    }
}
