// Stands in for the Unity engine (UnityEngine.CoreModule): Application, Debug, PlayerPrefs, Resources, SystemInfo.
// Folders and facts come from the host (UnityPlayerLoop.Configure). Debug writes to the console. PlayerPrefs are kept
// in persistentDataPath/PlayerPrefs.txt. Resources.Load reads the host's Resources folders (text files become
// TextAssets, images Texture2Ds) or objects the host registered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18,
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static readonly Dictionary<LogType, StackTraceLogType> s_StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();
        static readonly ConcurrentQueue<(string, string, LogType)> s_LogQueue = new ConcurrentQueue<(string, string, LogType)>();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static string dataPath { get; private set; }
        public static string streamingAssetsPath { get; private set; }
        public static string persistentDataPath { get; private set; }
        public static string temporaryCachePath { get; private set; }
        public static RuntimePlatform platform { get; private set; }
        public static string version { get; private set; }
        public static string productName { get; private set; }
        public static string companyName { get; private set; }
        public static string identifier { get; private set; }
        [Obsolete] public static string bundleIdentifier { get { return identifier; } }
        public static SystemLanguage systemLanguage { get; private set; }
        public static NetworkReachability internetReachability { get; private set; }
        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
        /// <summary>
        /// Fixed at true here, even when platform names an editor, whereas the Unity editor answers
        /// false outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only stored: nothing in this stub reads it, unlike Unity, where it throttles background
        /// loading.
        /// </summary>
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        static Application() { Configure(new UnityPlayerOptions()); }

        internal static void Configure(UnityPlayerOptions o)
        {
            string cwd = Directory.GetCurrentDirectory();
            dataPath = Path.GetFullPath(o.DataPath ?? Path.Combine(cwd, "Data"));
            streamingAssetsPath = Path.GetFullPath(o.StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"));
            persistentDataPath = Path.GetFullPath(o.PersistentDataPath ?? Path.Combine(cwd, "persistent"));
            temporaryCachePath = Path.GetFullPath(o.TemporaryCachePath ?? Path.Combine(persistentDataPath, "cache"));
            platform = o.Platform;
            version = o.Version;
            productName = o.ProductName;
            companyName = o.CompanyName;
            identifier = o.Identifier;
            systemLanguage = o.SystemLanguage;
            internetReachability = o.InternetReachability;
            Debug.isDebugBuild = o.IsDebugBuild;
            try { Directory.CreateDirectory(persistentDataPath); Directory.CreateDirectory(temporaryCachePath); }
            catch (Exception) { }
            PlayerPrefs.Reload();
        }

        /// <summary>Asks the player to quit: seen by the host as UnityPlayerLoop.QuitRequested.</summary>
        public static void Quit() { Quit(0); }
        /// <summary>
        /// Quit is honoured here even when platform names an editor, whereas Unity ignores
        /// Application.Quit in the editor.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && wantsToQuit.GetInvocationList().Cast<Func<bool>>().Any(f => !f())) return;
            UnityPlayerLoop.ExitCode = exitCode;
            UnityPlayerLoop.QuitRequested = true;
        }
        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url) { Console.WriteLine("[Application.OpenURL] " + url); }

        /// <summary>No advertising identifier on this platform: answers false, the callback is not called.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }

        /// <summary>
        /// The chosen type is stored, but nothing in this stub reads it: Debug hands Application an
        /// empty stack trace for every kind of log, whereas Unity fills one in as this setting
        /// asks.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { s_StackTraceTypes[logType] = stackTraceType; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); } catch (Exception) { }
            if (logMessageReceived == null) return;
            if (UnityPlayerLoop.IsMainThread)
            {
                DrainLogQueue();
                try { logMessageReceived?.Invoke(condition, stackTrace, type); } catch (Exception) { }
            }
            else s_LogQueue.Enqueue((condition, stackTrace, type));
        }
        internal static void DrainLogQueue()
        {
            while (s_LogQueue.TryDequeue(out var e))
                try { logMessageReceived?.Invoke(e.Item1, e.Item2, e.Item3); } catch (Exception) { }
        }
    }


    /// <summary>Writes to the console ("Warning: ", "Error: " before those kinds) and to Application.logMessageReceived.</summary>
    public static class Debug
    {
        static readonly object s_Lock = new object();
        public static bool isDebugBuild { get; internal set; }

        static void Write(LogType type, string message)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error || type == LogType.Exception ? "Error: " : type == LogType.Assert ? "Assert: " : "";
            lock (s_Lock) Console.Out.WriteLine(prefix + message);
            Application.RaiseLog(message, "", type);
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message)); }
        /// <summary>
        /// The context object is ignored in this stub, whereas the Unity editor highlights it when
        /// the log entry is clicked.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, Text(message)); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message)); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, Text(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message)); }
        public static void LogError(object message, Object context) { Write(LogType.Error, Text(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception == null ? "Null" : exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void LogAssertion(object message) { Write(LogType.Assert, Text(message)); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message)); }
        /// <summary>
        /// DrawLine and DrawRay draw nothing in this stub, whereas Unity draws these lines in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
    }

    /// <summary>Where Unity's log calls can be sent.</summary>
    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    /// <summary>Key/value settings, kept in persistentDataPath/PlayerPrefs.txt (written at the end of a frame that changed them, on Save and at shutdown).</summary>
    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static bool s_Dirty;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload()
        {
            lock (s_Lock)
            {
                s_Values = new Dictionary<string, object>();
                s_Dirty = false;
                if (!File.Exists(FilePath)) return;
                foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Unescape(parts[1]), value = Unescape(parts[2]);
                    switch (parts[0])
                    {
                        case "i": s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "f": s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                        case "s": s_Values[key] = value; break;
                    }
                }
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        static void Set(string key, object value) { lock (s_Lock) { s_Values[key] = value; s_Dirty = true; } }
        static T Get<T>(string key, T defaultValue) { lock (s_Lock) return s_Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (s_Lock) return s_Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (s_Values.Remove(key)) s_Dirty = true; } }

        internal static void SaveIfDirty() { if (s_Dirty) Save(); }
        public static void Save()
        {
            lock (s_Lock)
            {
                var sb = new StringBuilder();
                foreach (var p in s_Values)
                {
                    string kind = p.Value is int ? "i" : p.Value is float ? "f" : "s";
                    string value = p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
                    sb.Append(kind).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(value)).Append('\n');
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
                    s_Dirty = false;
                }
                catch (IOException e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>Loads assets by path (without extension) from the host's Resources folders or its registered objects.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        internal static void Register(string path, Object asset) { s_Registered[Normalize(path)] = asset; }
        static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            if (s_Registered.TryGetValue(path, out var registered) && !Object.IsNull(registered) && systemTypeInstance.IsInstanceOfType(registered)) return registered;
            foreach (var root in UnityPlayerLoop.Options.ResourcesPaths)
            {
                string basePath = Path.Combine(root, path);
                var dir = Path.GetDirectoryName(basePath);
                if (!Directory.Exists(dir)) continue;
                string stem = Path.GetFileName(basePath);
                foreach (var file in Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f))
                {
                    if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    var asset = LoadFile(file, systemTypeInstance);
                    if (asset != null) return asset;
                }
            }
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (s_Loaded.TryGetValue(file, out var cached) && !Object.IsNull(cached) && type.IsInstanceOfType(cached)) return cached;
            Object asset = null;
            if (TextExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset)))
                asset = new TextAsset(File.ReadAllBytes(file));
            else if (ImageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(file));
                asset = t;
            }
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                s_Loaded[file] = asset;
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            var result = s_Registered.Where(p => (p.Key + "/").StartsWith(path + "/", StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsInstanceOfType(p.Value)).Select(p => p.Value).ToList();
            foreach (var root in UnityPlayerLoop.Options.ResourcesPaths)
            {
                var dir = Path.Combine(root, path);
                if (!Directory.Exists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f))
                {
                    var asset = LoadFile(file, systemTypeInstance);
                    if (asset != null) result.Add(asset);
                }
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// Loads synchronously and completes the request before returning it, whereas Unity loads
        /// in the background and completes the request on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            r.Complete();
            return r;
        }

        /// <summary>Built-in engine assets (the default font): an empty object of the asked type named as asked.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var key = "builtin:" + path;
            if (!s_Registered.TryGetValue(key, out var o) || Object.IsNull(o))
            {
                o = (Object)Activator.CreateInstance(typeof(T), true);
                o.name = Path.GetFileNameWithoutExtension(path);
                s_Registered[key] = o;
            }
            return (T)o;
        }

        /// <summary>
        /// UnloadAsset does nothing here, and UnloadUnusedAssets finishes at once without freeing
        /// anything (the cached files stay cached), whereas Unity releases the asset's memory and
        /// the unused assets.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (Object.IsNull(go)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                result.AddRange(go.m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)));
            }
            result.AddRange(s_Loaded.Values.Concat(s_Registered.Values).Where(o => !Object.IsNull(o) && type.IsInstanceOfType(o)).Distinct());
            return result.ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    /// <summary>Facts about the machine, from .NET.</summary>
    public static class SystemInfo
    {
        static string s_DeviceId;
        /// <summary>
        /// Here this is a SHA-1 hex of the machine and user names, cached after the first read,
        /// whereas Unity derives it from the device's hardware or platform identifiers.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId != null) return s_DeviceId;
                using (var sha = System.Security.Cryptography.SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    return s_DeviceId = string.Concat(hash.Select(b => b.ToString("x2")));
                }
            }
        }
        /// <summary>
        /// Fixed at PC here, whereas Unity reports the machine's model.
        /// </summary>
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
}
