// Stands in for the Unity engine (UnityEngine.CoreModule): the player loop, Time, coroutines and yield instructions.
//
// UnityEngine.UnityPlayerLoop is the host's entry point (there is no Unity player here):
//   UnityPlayerLoop.Configure(new UnityPlayerOptions { DataPath = ..., StreamingAssetsPath = ..., PersistentDataPath = ...,
//                                                     ResourcesPaths = { ... } });
//   UnityPlayerLoop.RegisterScene("Bootstrap", scene => { ...build the scene's objects... });   // optional
//   SceneManager.LoadScene("Bootstrap");
//   while (!UnityPlayerLoop.QuitRequested) UnityPlayerLoop.RunFrame();    // or UnityPlayerLoop.Run(maxFrames)
//   UnityPlayerLoop.Shutdown();
// One frame (RunFrame): advance Time; engine callbacks from other threads; finish pending scene loads; Start for
// scripts enabled since the last frame; FixedUpdate; Update; due Invokes; coroutines (yield null / WaitForSeconds /
// AsyncOperation / nested); LateUpdate; Canvas.willRenderCanvases (UI layout); coroutines waiting for
// WaitForEndOfFrame; objects destroyed with Object.Destroy; PlayerPrefs written if changed.
// Application.Quit() sets QuitRequested; the quit messages (OnApplicationQuit, Application.quitting) are sent at the
// end of that frame or by Shutdown().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Folders and facts that the Unity player would know; given by the host before the first frame.</summary>
    public sealed class UnityPlayerOptions
    {
        public string DataPath;
        public string StreamingAssetsPath;
        public string PersistentDataPath;
        public string TemporaryCachePath;
        /// <summary>Folders whose files Resources.Load finds (Unity merges every Resources folder of a project).</summary>
        public List<string> ResourcesPaths = new List<string>();
        public RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        /// <summary>Application.version as a build stamps it: major.minor.changelist (the game's ClientVersionUtils reads the
        /// changelist, the part of six or more digits).</summary>
        public string Version = "1.0.20000000";
        public string ProductName = "Game";
        public string CompanyName = "DefaultCompany";
        public string Identifier = "com.DefaultCompany.Game";
        public bool IsDebugBuild;
        public SystemLanguage SystemLanguage = SystemLanguage.English;
        public NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class UnityPlayerLoop
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrameReal;
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> s_DestroyQueue = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly Dictionary<string, Action<Scene>> s_SceneBuilders = new Dictionary<string, Action<Scene>>(StringComparer.OrdinalIgnoreCase);
        static bool s_QuitSent;
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        class InvokeEntry { public MonoBehaviour target; public string method; public float due; public float repeat; public int frame; }

        public static UnityPlayerOptions Options { get; private set; } = new UnityPlayerOptions();
        public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == MainThreadId; } }
        /// <summary>True once Application.Quit() has been called.</summary>
        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }
        internal static double RealTime { get { return s_Clock.Elapsed.TotalSeconds; } }

        public static void Configure(UnityPlayerOptions options)
        {
            Options = options ?? new UnityPlayerOptions();
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Application.Configure(Options);
        }

        /// <summary>Tells what a scene holds: <paramref name="build"/> runs when the scene named <paramref name="sceneName"/> loads.</summary>
        public static void RegisterScene(string sceneName, Action<Scene> build) { s_SceneBuilders[sceneName] = build; }
        internal static Action<Scene> SceneBuilder(string name) { s_SceneBuilders.TryGetValue(name ?? "", out var b); return b; }

        /// <summary>A prefab: a game object that lives in no scene and is never active itself (no Awake/Start on its
        /// scripts); Object.Instantiate makes live copies of it, as of a prefab asset in Unity.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            EngineScenes.RemoveRoot(go);
            go.m_Scene = null;
            go.m_IsAsset = true;
            return go;
        }

        /// <summary>Makes <paramref name="asset"/> loadable by Resources.Load(<paramref name="path"/>).</summary>
        public static void RegisterResource(string path, Object asset) { Resources.Register(path, asset); }

        /// <summary>Runs frames until Application.Quit() or <paramref name="maxFrames"/> (0 = no limit), paced by Application.targetFrameRate (60 when unset).</summary>
        public static int Run(int maxFrames = 0)
        {
            int frames = 0;
            while (!QuitRequested && (maxFrames <= 0 || frames < maxFrames))
            {
                double start = RealTime;
                RunFrame();
                frames++;
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = 1.0 / fps - (RealTime - start);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return frames;
        }

        /// <summary>Runs one frame. <paramref name="deltaTime"/>: the frame's length in seconds (default: real time since the last frame).</summary>
        public static void RunFrame(float? deltaTime = null)
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            double now = RealTime;
            float dt = deltaTime ?? (float)(Time.frameCount == 0 ? 0.0 : now - s_LastFrameReal);
            s_LastFrameReal = now;
            Time.Advance(Math.Min(dt, Time.maximumDeltaTime));

            Application.DrainLogQueue();
            while (s_Posted.TryDequeue(out var posted))
            {
                try { posted(); } catch (Exception e) { Debug.LogException(e); }
            }
            EngineScenes.ProcessLoads();
            RunStarts();
            ForEachBehaviour("FixedUpdate");
            RunStarts();
            ForEachBehaviour("Update");
            RunInvokes();
            EngineCoroutines.RunPhase(false);
            RunStarts();
            ForEachBehaviour("LateUpdate");
            try { Canvas.RaiseWillRender(); } catch (Exception e) { Debug.LogException(e); }
            EngineCoroutines.RunPhase(true);
            RunDestroys();
            PlayerPrefs.SaveIfDirty();
            if (QuitRequested && !s_QuitSent) SendQuit();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active script, as a mobile player does on suspend/resume.</summary>
        public static void SendApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
        public static void SendApplicationFocus(bool focused) { Application.isFocused = focused; Broadcast("OnApplicationFocus", focused); }

        /// <summary>Ends the run: quit messages (once), then every object is destroyed and PlayerPrefs written.</summary>
        public static void Shutdown()
        {
            QuitRequested = true;
            if (!s_QuitSent) SendQuit();
            foreach (var go in GameObject.s_All.ToArray())
                if (!Object.IsNull(go) && go.transform.parent == null) EngineLifecycle.DestroyNow(go);
            PlayerPrefs.Save();
        }

        static void SendQuit()
        {
            s_QuitSent = true;
            Broadcast("OnApplicationQuit", null);
            Application.RaiseQuitting();
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var mb in EngineLifecycle.s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.isActiveAndEnabled && EngineMessages.Find(mb.GetType(), message, arg != null) != null)
                    EngineMessages.Send(mb, message, arg, arg != null);
        }

        /// <summary>Runs <paramref name="action"/> on the main thread at the start of the next frame (engine callbacks from other threads).</summary>
        internal static void Post(Action action) { s_Posted.Enqueue(action); }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_StartQueue.Add(mb);
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (EngineMessages.Invoke(mb, "Start", null, false) is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
        }

        static void ForEachBehaviour(string message)
        {
            EngineLifecycle.s_Behaviours.RemoveAll(b => b.m_Destroyed);
            foreach (var mb in EngineLifecycle.s_Behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled && EngineMessages.Find(mb.GetType(), message) != null)
                    EngineMessages.Send(mb, message);
        }

        // ---- Invoke ---------------------------------------------------------------------------------------------
        internal static void ScheduleInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat, frame = Time.frameCount });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_Invokes.Any(e => e.target == (object)target && (method == null || e.method == method));
        }
        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.target.m_Destroyed) { s_Invokes.Remove(e); continue; }
                // An Invoke made during a frame runs no earlier than the next frame, as in Unity.
                if (Time.time < e.due || e.frame >= Time.frameCount || !s_Invokes.Contains(e)) continue;
                if (e.repeat > 0f) e.due += e.repeat; else s_Invokes.Remove(e);
                if (e.target.m_GameObject.activeInHierarchy) EngineMessages.Send(e.target, e.method);
            }
        }

        // ---- Destroy --------------------------------------------------------------------------------------------
        internal static void ScheduleDestroy(Object obj, float t) { s_DestroyQueue.Add((obj, Time.time + t)); }
        static void RunDestroys()
        {
            foreach (var entry in s_DestroyQueue.ToArray())
            {
                if (entry.due > Time.time) continue;
                s_DestroyQueue.Remove(entry);
                EngineLifecycle.DestroyNow(entry.obj);
            }
        }
    }

    /// <summary>The frame clock. Advanced by UnityPlayerLoop.RunFrame.</summary>
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Math.Max(0f, value); } }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)UnityPlayerLoop.RealTime; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * s_TimeScale;
            time += deltaTime;
            smoothDeltaTime = smoothDeltaTime == 0f ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
        }
    }

    // ---- coroutines -------------------------------------------------------------------------------------------------

    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside their parent).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;
        internal float m_WaitUntil;
        internal int m_LastStepFrame = -1;
        internal Coroutine() { }
    }

    internal static class EngineCoroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            c.m_Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner?.m_Coroutines.Remove(c);
            s_Running.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.m_Wait;
            if (endOfFrame) return w is WaitForEndOfFrame;
            if (w is WaitForEndOfFrame) return false;
            if (c.m_LastStepFrame == Time.frameCount) return false;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= c.m_WaitUntil;
            if (w is Coroutine other) return other.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        internal static void RunPhase(bool endOfFrame)
        {
            foreach (var c in s_Running.ToArray())
            {
                if (c.m_Done) continue;
                if (Object.IsNull(c.m_Owner) || !c.m_Owner.gameObject.activeInHierarchy) { Stop(c); continue; }
                if (Ready(c, endOfFrame)) Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            c.m_LastStepFrame = Time.frameCount;
            c.m_Wait = null;
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Stop(c); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Stop(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                var current = top.Current;
                switch (current)
                {
                    case null:
                        c.m_Wait = null; return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        c.m_Wait = other; return;
                    case WaitForSeconds wfs:
                        c.m_Wait = wfs; c.m_WaitUntil = Time.time + wfs.m_Seconds; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.m_Wait = op; return;
                    case IEnumerator nested:
                        c.m_Stack.Push(nested); continue;
                    default:
                        c.m_Wait = current; return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A yield instruction the coroutine polls each frame through keepWaiting.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }


    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }


    /// <summary>A background operation (scene load, asset load, web request): done when isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } internal set { m_Progress = value; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            var handler = m_Completed;
            m_Completed = null;
            handler?.Invoke(this);
        }
    }
}
