// Stands in for the Unity engine's platform and service modules: AndroidJNIModule (AndroidJavaClass/Object call the
// stand-in device's Java classes, AndroidDevice.cs; any other class throws: there is no Java VM here), UnityWebRequestWWWModule (WWW does real HTTP through HttpClient
// on a pool thread and reads file:// addresses; no async code, as the game's 005 declares its own Task), UnityEngine.Profiling (memory figures from the .NET GC), UnityEngine.Assertions,
// UnityEngine.SocialPlatforms (no platform: the local user never signs in), UnityEngine.Analytics (no events sent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    // ---- Android ------------------------------------------------------------------------------------------------------
    public sealed class AndroidJavaException : Exception { public AndroidJavaException(string message) : base(message) { } }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string m_ClassName;
        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; if (!(this is AndroidJavaClass)) AndroidDevice.New(className); }
        protected AndroidJavaObject() { }
        internal static Exception NoJava(string member) { return new AndroidJavaException("No Java VM on this platform: cannot call " + member); }
        public void Call(string methodName, params object[] args) { AndroidDevice.Find(m_ClassName, methodName, false)(args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return (ReturnType)AndroidDevice.Find(m_ClassName, methodName, false)(args); }
        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Find(m_ClassName, methodName, true)(args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return (ReturnType)AndroidDevice.Find(m_ClassName, methodName, true)(args); }
        /// <summary>
        /// Every field read or write throws here, whereas Unity on Android reads or sets the Java
        /// field through JNI.
        /// </summary>
        public FieldType Get<FieldType>(string fieldName) { throw NoJava(m_ClassName + "." + fieldName); }
        public void Set<FieldType>(string fieldName, FieldType val) { throw NoJava(m_ClassName + "." + fieldName); }
        public FieldType GetStatic<FieldType>(string fieldName) { throw NoJava(m_ClassName + "." + fieldName); }
        public void SetStatic<FieldType>(string fieldName, FieldType val) { throw NoJava(m_ClassName + "." + fieldName); }
        /// <summary>
        /// This does nothing, whereas Unity releases the object's JNI reference here.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }


    public static class AndroidJNI
    {
        /// <summary>
        /// This returns 0 and attaches nothing, whereas Unity attaches the calling thread to the
        /// Java VM.
        /// </summary>
        public static int AttachCurrentThread() { return 0; }
        public static int DetachCurrentThread() { return 0; }
    }

    // ---- WWW ----------------------------------------------------------------------------------------------------------
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();
        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? ""))); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
        public byte[] data
        {
            get
            {
                return Encoding.ASCII.GetBytes(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.Value)))));
            }
        }
    }

    /// <summary>A web request that runs at once in the background (HttpClient; file:// read from disk). Done when
    /// isDone; error is set for a failed transfer or an HTTP status outside 2xx, as Unity's WWW reports it.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        long m_Downloaded;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            ThreadPool.QueueUserWorkItem(_ => Run(url, postData, headers));
        }

        void Run(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(address);
                if (uri.IsFile)
                {
                    m_Bytes = File.ReadAllBytes(uri.LocalPath);
                    m_Downloaded = m_Bytes.Length;
                    return;
                }
                using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
                {
                    if (postData != null) request.Content = new ByteArrayContent(postData);
                    if (headers != null)
                        foreach (var h in headers)
                        {
                            if (h.Key.Equals("content-length", StringComparison.OrdinalIgnoreCase)) continue;
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            {
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    using (var response = s_Client.Send(request, m_Cancel.Token))
                    {
                        var headersOut = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase
                        };
                        foreach (var h in response.Headers.Concat(response.Content.Headers)) headersOut[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        m_Headers = headersOut;
                        using (var body = response.Content.ReadAsStream(m_Cancel.Token))
                        using (var buffer = new MemoryStream())
                        {
                            body.CopyTo(buffer);
                            m_Bytes = buffer.ToArray();
                        }
                        m_Downloaded = m_Bytes.Length;
                        if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException) { m_Error = "Request aborted"; }
            catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; }
            finally { m_Done = true; }
        }

        public string url { get; }
        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }
        /// <summary>
        /// Progress is only 0 or 1 and jumps at completion, whereas Unity's WWW reports fractional
        /// progress while data arrives. bytesDownloaded likewise stays 0 until the end.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public int bytesDownloaded { get { return (int)m_Downloaded; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }
        /// <summary>
        /// The texture is built once from bytes and then reused, whereas Unity's WWW makes a new
        /// Texture2D on every read.
        /// </summary>
        public Texture2D texture { get { if (m_Texture == null) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(bytes); } return m_Texture; } }
        /// <summary>
        /// This is always null, whereas Unity builds an AssetBundle from the downloaded data.
        /// </summary>
        public AssetBundle assetBundle { get { return null; } }
        public void Dispose() { if (!m_Done) m_Cancel.Cancel(); }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Memory figures from the .NET runtime; samples are not recorded.</summary>
    public static class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// The stub reports that no profiler is supported, and BeginSample records nothing, whereas
        /// Unity records samples in development builds.
        /// </summary>
        public static bool supported { get { return false; } }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        /// <summary>
        /// The figures are the managed .NET heap only, not the native allocator totals that Unity
        /// reports.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemoryLong() { return GC.GetGCMemoryInfo().HeapSizeBytes; }
        public static long GetTotalUnusedReservedMemoryLong() { return Math.Max(0, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong()); }
        public static long GetMonoHeapSizeLong() { return GetTotalReservedMemoryLong(); }
        public static long GetMonoUsedSizeLong() { return GetTotalAllocatedMemoryLong(); }
        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, GetTotalAllocatedMemoryLong()); }
        public static uint GetTotalReservedMemory() { return (uint)Math.Min(uint.MaxValue, GetTotalReservedMemoryLong()); }
        public static uint GetTotalUnusedReservedMemory() { return (uint)Math.Min(uint.MaxValue, GetTotalUnusedReservedMemoryLong()); }
        public static uint GetMonoHeapSize() { return (uint)Math.Min(uint.MaxValue, GetMonoHeapSizeLong()); }
        public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GetMonoUsedSizeLong()); }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message { get { return m_UserMessage != null ? base.Message + "\n" + m_UserMessage : base.Message; } }
    }

    /// <summary>Failed assertions are logged as Unity does (raiseExceptions false).</summary>
    public static class Assert
    {
        public static bool raiseExceptions = false;
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage != null ? message + "\n" + userMessage : message);
        }
        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
        public static void IsNull<T>(T value, string message) where T : class { if (!(value == null || (value is Object o && o == null))) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }
        public static void IsNotNull<T>(T value, string message) where T : class { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }
        public static void AreApproximatelyEqual(float expected, float actual) { AreApproximatelyEqual(expected, actual, null, 1e-5f); }
        public static void AreApproximatelyEqual(float expected, float actual, string message) { AreApproximatelyEqual(expected, actual, message, 1e-5f); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) { AreApproximatelyEqual(expected, actual, null, tolerance); }
        public static void AreApproximatelyEqual(float expected, float actual, string message, float tolerance) { if (Math.Abs(actual - expected) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }
    public interface IUserProfile { string userName { get; } string id { get; } bool isFriend { get; } UserState state { get; } Texture2D image { get; } }
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
        IUserProfile[] friends { get; }
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        void Authenticate(ILocalUser user, Action<bool, string> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
    }

    /// <summary>No social platform here: authentication always answers "not signed in".</summary>
    public sealed class Local : ISocialPlatform
    {
        sealed class User : ILocalUser
        {
            /// <summary>
            /// Sign-in always fails here, and so do ReportProgress and ReportScore, whereas Unity's
            /// own Local platform signs in a made-up local user and succeeds.
            /// </summary>
            public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
            public void Authenticate(Action<bool, string> callback) { callback?.Invoke(false, "No social platform available"); }
            public bool authenticated { get { return false; } }
            public bool underage { get { return false; } }
            public IUserProfile[] friends { get { return new IUserProfile[0]; } }
            public string userName { get { return ""; } }
            public string id { get { return "0"; } }
            public bool isFriend { get { return false; } }
            public UserState state { get { return UserState.Offline; } }
            public Texture2D image { get { return null; } }
        }
        readonly ILocalUser m_User = new User();
        public ILocalUser localUser { get { return m_User; } }
        public void Authenticate(ILocalUser user, Action<bool> callback) { user.Authenticate(callback); }
        public void Authenticate(ILocalUser user, Action<bool, string> callback) { user.Authenticate(callback); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static SocialPlatforms.ISocialPlatform s_Active;
        public static SocialPlatforms.ISocialPlatform Active { get { return s_Active ?? (s_Active = new SocialPlatforms.Local()); } set { s_Active = value; } }
        public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
    /// <summary>Unity Analytics is off here: events are accepted and not sent.</summary>
    public static class Analytics
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// This returns AnalyticsDisabled whatever enabled is set to and sends nothing, whereas
        /// Unity queues the event for its analytics service.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency) { return AnalyticsResult.AnalyticsDisabled; }
    }
}
