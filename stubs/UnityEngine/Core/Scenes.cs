// Stands in for the Unity engine (UnityEngine.SceneManagement): scenes. No scene files exist here: a scene loaded by
// name is empty, unless the host told what it holds (UnityPlayerLoop.RegisterScene). Loads finish at the start of
// the next frame (LoadScene too, as in Unity); Single loads destroy the objects of the scenes they replace, except
// those kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    internal sealed class EngineSceneData
    {
        static int s_NextHandle = 1;
        internal readonly int handle = s_NextHandle++;
        internal string name;
        internal string path;
        internal int buildIndex;
        internal bool loaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }


    public struct Scene : IEquatable<Scene>
    {
        internal readonly EngineSceneData m_Data;
        internal Scene(EngineSceneData data) { m_Data = data; }

        public int handle { get { return m_Data?.handle ?? 0; } }
        public string name { get { return m_Data?.name; } set { if (m_Data != null) m_Data.name = value; } }
        public string path { get { return m_Data?.path; } }
        public int buildIndex { get { return m_Data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
        public bool isDirty { get { return false; } }
        public bool IsValid() { return m_Data != null; }
        public GameObject[] GetRootGameObjects() { return m_Data == null ? new GameObject[0] : m_Data.roots.ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); if (m_Data != null) rootGameObjects.AddRange(m_Data.roots); }

        public bool Equals(Scene other) { return m_Data == other.m_Data; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
    }

    internal static class EngineScenes
    {
        internal static readonly List<EngineSceneData> s_Loaded = new List<EngineSceneData>();
        internal static readonly EngineSceneData DontDestroyScene = new EngineSceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
        static readonly List<(EngineSceneData scene, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(EngineSceneData, LoadSceneMode, AsyncOperation)>();
        static readonly Dictionary<string, int> s_BuildIndices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        internal static EngineSceneData s_Active;
        internal static EngineSceneData s_Building;

        static EngineScenes()
        {
            s_Active = new EngineSceneData { name = "", path = "", buildIndex = -1, loaded = true };
            s_Loaded.Add(s_Active);
        }

        internal static EngineSceneData SceneForNewObjects { get { return s_Building ?? s_Active ?? DontDestroyScene; } }

        internal static void AddRoot(GameObject go, EngineSceneData scene)
        {
            go.m_Scene = scene;
            if (!scene.roots.Contains(go)) scene.roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go)
        {
            go.m_Scene?.roots.Remove(go);
        }
        internal static void MoveRoot(GameObject go, EngineSceneData scene)
        {
            if (go.m_Scene == scene) return;
            RemoveRoot(go);
            AddRoot(go, scene);
        }

        internal static int BuildIndex(string name)
        {
            // Any name gets a build index here, given out in the order names are first requested;
            // Unity takes indices from the build settings and refuses to load a scene that is not
            // listed there.
            if (!s_BuildIndices.TryGetValue(name, out var i)) s_BuildIndices[name] = i = s_BuildIndices.Count;
            return i;
        }
        internal static string NameOf(int buildIndex)
        {
            return s_BuildIndices.FirstOrDefault(p => p.Value == buildIndex).Key ?? ("Scene" + buildIndex);
        }

        internal static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // The path is always built as Assets/Scenes/<name>.unity, unlike Unity, which reports
            // the scene asset's real project path.
            var data = new EngineSceneData { name = System.IO.Path.GetFileNameWithoutExtension(name), path = "Assets/Scenes/" + System.IO.Path.GetFileNameWithoutExtension(name) + ".unity" };
            data.buildIndex = BuildIndex(data.name);
            s_Pending.Add((data, mode, op));
            // Progress jumps straight to 0.9 as soon as the load is queued; in Unity it climbs
            // from 0 toward 0.9 while the load runs.
            op.progress = 0.9f;
            return op;
        }

        internal static void ProcessLoads()
        {
            while (s_Pending.Count > 0)
            {
                var (data, mode, op) = s_Pending[0];
                if (!op.allowSceneActivation) return;
                s_Pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                    foreach (var old in s_Loaded.ToArray()) Unload(old);
                data.loaded = true;
                s_Loaded.Add(data);
                var previous = s_Active;
                if (mode == LoadSceneMode.Single || s_Active == null) s_Active = data;
                var builder = UnityPlayerLoop.SceneBuilder(data.name);
                if (builder != null)
                {
                    s_Building = data;
                    try { builder(new Scene(data)); }
                    catch (Exception e) { Debug.LogException(e); }
                    finally { s_Building = null; }
                }
                op.Complete();
                SceneManager.RaiseLoaded(new Scene(data), mode);
                if (s_Active != previous) SceneManager.RaiseActiveChanged(new Scene(previous), new Scene(s_Active));
            }
        }

        internal static void Unload(EngineSceneData data)
        {
            if (!s_Loaded.Contains(data)) return;
            foreach (var go in data.roots.ToArray()) EngineLifecycle.DestroyNow(go);
            data.roots.Clear();
            data.loaded = false;
            s_Loaded.Remove(data);
            if (s_Active == data) s_Active = s_Loaded.FirstOrDefault();
            SceneManager.RaiseUnloaded(new Scene(data));
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) { Safe(() => sceneLoaded?.Invoke(s, m)); }
        internal static void RaiseUnloaded(Scene s) { Safe(() => sceneUnloaded?.Invoke(s)); }
        internal static void RaiseActiveChanged(Scene a, Scene b) { Safe(() => activeSceneChanged?.Invoke(a, b)); }
        static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        public static int sceneCount { get { return EngineScenes.s_Loaded.Count; } }

        public static Scene GetActiveScene() { return new Scene(EngineScenes.s_Active); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var previous = EngineScenes.s_Active;
            EngineScenes.s_Active = scene.m_Data;
            if (previous != scene.m_Data) RaiseActiveChanged(new Scene(previous), scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { return new Scene(EngineScenes.s_Loaded[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(EngineScenes.s_Loaded.FirstOrDefault(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase) || s.path == name)); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(EngineScenes.s_Loaded.FirstOrDefault(s => s.buildIndex == buildIndex)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineScenes.Queue(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(EngineScenes.NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineScenes.Queue(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineScenes.Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(EngineScenes.NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) return null;
            var op = new AsyncOperation();
            // The scene is unloaded and the operation completed before this method returns,
            // whereas in Unity the unload runs over later frames and the operation completes then.
            EngineScenes.Unload(scene.m_Data);
            op.Complete();
            return op;
        }
        [Obsolete] public static bool UnloadScene(string sceneName) { return UnloadSceneAsync(sceneName) != null; }

        public static Scene CreateScene(string sceneName)
        {
            var data = new EngineSceneData { name = sceneName, path = "", buildIndex = -1, loaded = true };
            EngineScenes.s_Loaded.Add(data);
            return new Scene(data);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.IsValid()) return;
            // Passing a child object moves its whole root hierarchy in this stub, while Unity
            // accepts only root objects for this call.
            EngineScenes.MoveRoot(go.transform.root.gameObject, scene.m_Data);
        }
    }
}
