// Stands in for the Unity engine's drawing, audio, physics, input, animation and screen modules
// (UnityEngine.CoreModule, AudioModule, PhysicsModule, InputModule, AnimationModule, ParticleSystemModule, IMGUIModule,
// TextRenderingModule). There is no screen, speaker, physics world or input device here: these components keep the
// values set on them and do nothing else. Input reports nothing pressed and no touches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---- rendering --------------------------------------------------------------------------------------------------
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unlike Unity, where reading material gives this renderer its own copy, this getter
        /// returns the first stored material itself. Setting it replaces the whole list with that
        /// one entry, and sharedMaterial is the same value.
        /// </summary>
        public Material material { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { m_Materials = new[] { value }; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        /// <summary>
        /// Unity returns a copy of the array, but this returns the stored array itself, so writing
        /// into it changes the renderer. A null array is stored as an empty one.
        /// </summary>
        public Material[] materials { get { return m_Materials; } set { m_Materials = value ?? new Material[0]; } }
        public Material[] sharedMaterials { get { return m_Materials; } set { materials = value; } }
        /// <summary>
        /// Unity gives the world box around the drawn geometry, but here it is always a zero-size
        /// box at the transform's position.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Both are empty, so a block is never stored and GetPropertyBlock leaves dest as it was.
        /// Unity keeps and returns the renderer's block.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public Transform[] bones { get; set; } = new Transform[0]; }
    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
        [Obsolete] public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }
    public sealed class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }

    /// <summary>Mesh data kept in arrays.</summary>
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount { get { return vertices.Length; } }
        public Bounds bounds { get; set; }
        public void Clear() { Clear(true); }
        /// <summary>
        /// Unlike Unity's Clear, which drops all vertex data, this leaves uv2 and bounds as they
        /// were and ignores keepVertexLayout.
        /// </summary>
        public void Clear(bool keepVertexLayout) { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); }
        /// <summary>
        /// Vector4 UVs are dropped here, as are Vector2 UVs on any channel other than 0 and 1.
        /// Unity stores them.
        /// </summary>
        public void SetUVs(int channel, List<Vector4> uvs) { }
        /// <summary>
        /// The submesh index is ignored, so each call replaces the single triangle list. Unity
        /// keeps one list per submesh.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) { triangles = t; }
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        /// <summary>Nothing renders here: never raised.</summary>
        public static CameraCallback onPreCull, onPreRender, onPostRender;
        static readonly List<Camera> s_All = new List<Camera>();
        public static Camera main { get { foreach (var c in s_All) if (c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c; return null; } }
        public static Camera current { get { return null; } }
        public Camera() { s_All.Add(this); }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// The setter ignores its value, while Unity lets a set aspect override the ratio. The
        /// getter is always screen width over height, or 1 when the height is 0, and pixelRect's
        /// setter is ignored too.
        /// </summary>
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } set { } }
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } set { } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>Orthographic mapping of the camera's view (or a simple pinhole when perspective) onto the screen size.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Unity maps points into the camera's viewport rect, but rect is not read here, so the
            // whole screen is used; ScreenToWorldPoint ignores rect the same way.
            var local = transform.InverseTransformPoint(position);
            float halfH = orthographic ? orthographicSize : Math.Max(0.0001f, local.z) * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            return new Vector3((local.x / halfW * 0.5f + 0.5f) * pixelWidth, (local.y / halfH * 0.5f + 0.5f) * pixelHeight, local.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position) { var s = WorldToScreenPoint(position); return new Vector3(s.x / Math.Max(1, pixelWidth), s.y / Math.Max(1, pixelHeight), s.z); }
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z); }
        public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
        public Vector3 ViewportToWorldPoint(Vector3 position) { return ScreenToWorldPoint(ViewportToScreenPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float z = position.z;
            float halfH = orthographic ? orthographicSize : Math.Max(0.0001f, z) * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            var local = new Vector3((position.x / Math.Max(1, pixelWidth) - 0.5f) * 2f * halfW, (position.y / Math.Max(1, pixelHeight) - 0.5f) * 2f * halfH, z);
            return transform.TransformPoint(local);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
        public Ray ViewportPointToRay(Vector3 position) { return ScreenPointToRay(ViewportToScreenPoint(position)); }
        public void Render() { }
    }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Light : Behaviour { public Color color { get; set; } = Color.white; public float intensity { get; set; } = 1f; public float range { get; set; } = 10f; }


    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
    }


    public sealed class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    // ---- screen -----------------------------------------------------------------------------------------------------
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public struct Resolution { public int width; public int height; public int refreshRate; }

    /// <summary>A fixed virtual screen (the host may change its size).</summary>
    public static class Screen
    {
        /// <summary>
        /// Unlike Unity, where Screen.width and height are read-only, both can be set here. Camera
        /// pixel sizes and Display follow the new values.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
    }

    // ---- input ------------------------------------------------------------------------------------------------------
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111,
        P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, LeftCommand = 310, RightCommand = 309,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, BackQuote = 96, Menu = 319,
    }

    /// <summary>No input device: nothing is ever pressed, there are no touches.</summary>
    public static class Input
    {
        public static string inputString { get { return ""; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool mousePresent { get { return false; } }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool touchSupported { get { return false; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKey(string name) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKeyUp(string name) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        /// <summary>
        /// Unity throws for an axis name that is not set up, but here any name gives 0.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
    }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }
    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        public static bool isSupported { get { return false; } }
        public static bool visible { get { return false; } }
        public static Rect area { get { return new Rect(); } }
        public string text { get; set; } = "";
        public bool active { get; set; }
        public Status status { get { return Status.Canceled; } }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return new TouchScreenKeyboard { text = text ?? "" };
        }
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }
    /// <summary>No device: movies are not shown (the call returns at once), nothing vibrates.</summary>
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path) { return false; }
        public static bool PlayFullScreenMovie(string path, Color bgColor) { return false; }
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return false; }
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { return false; }
    }

    // ---- physics ----------------------------------------------------------------------------------------------------
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
    public struct RaycastHit2D { public Vector2 point; public Vector2 normal; public float distance; public Collider2D collider; public Transform transform { get { return collider != null ? collider.transform : null; } } public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; } }
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>
        /// Unity tests the ray against the collider's shape, but here there is never a hit and
        /// hitInfo is left at its default. ClosestPoint is always the transform position.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default(RaycastHit); return false; }
        public Vector3 ClosestPoint(Vector3 position) { return transform.position; }
    }
    public class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
    public class Collider2D : Behaviour { public bool isTrigger { get; set; } public bool OverlapPoint(Vector2 point) { return false; } }

    // ---- audio ------------------------------------------------------------------------------------------------------
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>Plays nothing; isPlaying follows Play/Stop and ends after the clip's length.</summary>
    public sealed class AudioSource : Behaviour
    {
        float m_StartTime = -1f;
        bool m_Playing, m_Paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        /// <summary>
        /// In Unity a pause holds the playback position. Here the clock keeps running from Play, so
        /// time grows during a pause.
        /// </summary>
        public float time { get { return m_Playing ? Time.time - m_StartTime : 0f; } set { m_StartTime = Time.time - value; } }
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (!loop && clip != null && clip.length > 0f && Time.time - m_StartTime >= clip.length / Math.Max(0.01f, Math.Abs(pitch))) m_Playing = false;
                return m_Playing;
            }
        }
        public void Play() { m_Playing = true; m_Paused = false; m_StartTime = Time.time; }
        /// <summary>
        /// The delay is ignored and playback starts at once, while Unity waits that many samples.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // ---- animation --------------------------------------------------------------------------------------------------
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter { public string name { get; set; } public AnimatorControllerParameterType type { get; set; } public int nameHash { get { return Animator.StringToHash(name); } } }
    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }

    public struct AnimatorStateInfo
    {
        internal int m_Hash; internal float m_NormalizedTime;
        public int shortNameHash { get { return m_Hash; } }
        public int nameHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        /// <summary>No clips play: a state lasts no time.</summary>
        public float length { get { return 0f; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }
    }

    /// <summary>Keeps parameters and the state last asked for (Play/CrossFade); no animation plays, so states never
    /// advance by themselves and animation events are not raised.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, int> m_LayerStates = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public static int StringToHash(string name)
        {
            unchecked { uint h = 2166136261; foreach (char c in name ?? "") { h ^= c; h *= 16777619; } return (int)h; }
        }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return runtimeAnimatorController != null; } }
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }
        public int parameterCount { get { return 0; } }

        public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        /// <summary>
        /// The damping arguments are ignored and the value is set at once, while Unity moves toward
        /// it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Floats.TryGetValue(id, out var v) ? v : 0f; }
        public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return m_Ints.TryGetValue(id, out var v) ? v : 0; }
        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return m_Bools.TryGetValue(id, out var v) && v; }
        /// <summary>
        /// No transition runs here to consume a trigger, unlike Unity, so a trigger stays set until
        /// ResetTrigger.
        /// </summary>
        public void SetTrigger(string name) { m_Triggers.Add(StringToHash(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { m_Triggers.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_LayerStates[Math.Max(0, layer)] = stateNameHash; }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer); }
        /// <summary>
        /// normalizedTime is always 1 and length is 0, while Unity reports the state's real
        /// progress. A layer never played gives hash 0.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { m_LayerStates.TryGetValue(layerIndex, out var h); return new AnimatorStateInfo { m_Hash = h, m_NormalizedTime = 1f }; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool HasState(int layerIndex, int stateID) { return true; }
        /// <summary>
        /// Any name gives 0, while Unity returns -1 for a layer that is not found.
        /// </summary>
        public int GetLayerIndex(string layerName) { return 0; }
        public void Update(float deltaTime) { }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public void SampleAnimation(GameObject go, float time) { }
    }
    public sealed class AnimationState
    {
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public AnimationClip clip { get; set; }
        public string name { get; set; }
        public int layer { get; set; }
    }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    /// <summary>Legacy animation: keeps clips and states, plays nothing.</summary>
    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return false; } }
        public AnimationState this[string name] { get { m_States.TryGetValue(name, out var s); return s; } }
        public bool Play() { return clip != null; }
        public bool Play(string animation) { return m_States.ContainsKey(animation); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation, PlayMode mode) { return Play(animation); }
        public void CrossFade(string animation) { }
        public void CrossFade(string animation, float fadeLength) { }
        public void Stop() { }
        public void Stop(string name) { }
        public void Rewind() { }
        public void Rewind(string name) { }
        public void Sample() { }
        public bool IsPlaying(string name) { return false; }
        public System.Collections.IEnumerator GetEnumerator() { return m_States.Values.GetEnumerator(); }
    }

    // ---- particles --------------------------------------------------------------------------------------------------
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    /// <summary>Emits nothing; play state and module settings are kept.</summary>
    public sealed class ParticleSystem : Component
    {
        bool m_Playing, m_Paused;
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public int particleCount { get { return 0; } }
        public float time { get; set; }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        /// <summary>
        /// A new ShapeModule with no link to the system is made on each read, so settings written
        /// to it are lost. Unity's shape module writes through to the system, as main and emission
        /// do here.
        /// </summary>
        public ShapeModule shape { get { return new ShapeModule(); } }
        internal float m_Duration = 5f, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_SimulationSpeed = 1f, m_RateOverTime = 10f;
        internal bool m_Loop = true, m_PlayOnAwake = true, m_EmissionEnabled = true;
        internal Color m_StartColor = Color.white;
        internal int m_MaxParticles = 1000;
        public void Play() { Play(true); }
        public void Play(bool withChildren) { m_Playing = true; m_Paused = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) { p.m_Playing = true; p.m_Paused = false; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { m_Playing = false; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.m_Playing = false; }
        public void Pause() { Pause(true); }
        /// <summary>
        /// Children are not paused even when withChildren is true.
        /// </summary>
        public void Pause(bool withChildren) { m_Paused = true; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public void Emit(int count) { }
        /// <summary>No particles exist here: copies none.</summary>
        public int GetParticles(Particle[] particles) { return 0; }
        public int GetParticles(Particle[] particles, int size) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
        public void SetParticles(Particle[] particles) { }
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
        }
        public struct Burst
        {
            public Burst(float time, short count) { this.time = time; minCount = maxCount = count; cycleCount = 1; repeatInterval = 0f; }
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; cycleCount = 1; repeatInterval = 0f; }
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
        }
        /// <summary>
        /// Unity counts a system alive while particles remain, but here it is alive only while
        /// playing and not paused.
        /// </summary>
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
        [Obsolete] public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        [Obsolete] public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        [Obsolete] public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        [Obsolete] public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        [Obsolete] public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        [Obsolete] public float duration { get { return m_Duration; } }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public ParticleSystemCurveMode mode { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = constantMax = constant; curveMultiplier = 1f; mode = ParticleSystemCurveMode.Constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; curveMultiplier = 1f; mode = ParticleSystemCurveMode.TwoConstants; }
            /// <summary>
            /// No curve is evaluated: any time gives constant, which for the two-constant form is
            /// the max.
            /// </summary>
            public float Evaluate(float time) { return constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) { this.color = color; colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; colorMin = colorMax = color; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            /// <summary>
            /// Only .constant is kept, so a range collapses to its max: new MinMaxCurve(1, 3) is
            /// stored and read back as 3. Unity keeps both bounds.
            /// </summary>
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value.constant; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value.constant; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value.constant; } }
            /// <summary>
            /// This value lives in the struct copy returned by main, so a value set here is lost,
            /// while Unity stores it on the system.
            /// </summary>
            public MinMaxCurve startDelay { get; set; }
            /// <summary>
            /// Only .color is kept and any gradient is dropped, while Unity keeps the gradient.
            /// </summary>
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value.color; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value.constant; } }
            public int GetBursts(Burst[] bursts) { return 0; }
        }
        public struct ShapeModule { public bool enabled { get; set; } public float radius { get; set; } public float angle { get; set; } public Vector3 scale { get; set; } public Vector3 position { get; set; } }
    }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode { get; set; }
        /// <summary>
        /// mode is never read, so keys always blend, even in Fixed mode where Unity steps between
        /// them.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeys, k => k.time, k => k.color, time, Color.white);
            c.a = Sample(alphaKeys, k => k.time, k => new Color(0f, 0f, 0f, k.alpha), time, Color.white).a;
            return c;
        }
        static Color Sample<T>(T[] keys, Func<T, float> t, Func<T, Color> v, float time, Color d)
        {
            if (keys == null || keys.Length == 0) return d;
            var sorted = new List<T>(keys); sorted.Sort((a, b) => t(a).CompareTo(t(b)));
            if (time <= t(sorted[0])) return v(sorted[0]);
            for (int i = 1; i < sorted.Count; i++)
                if (time <= t(sorted[i])) return Color.Lerp(v(sorted[i - 1]), v(sorted[i]), Mathf.InverseLerp(t(sorted[i - 1]), t(sorted[i]), time));
            return v(sorted[sorted.Count - 1]);
        }
    }
    public enum GradientMode { Blend = 0, Fixed = 1 }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    // ---- IMGUI and text generation -------------------------------------------------------------------------------------
    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Only fontSize, alignment, wordWrap and richText are copied, and the other properties
        /// start as in a new style. Unity copies them all.
        /// </summary>
        public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText; } }
        public int fontSize { get; set; }
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public static GUIStyle none { get { return new GUIStyle(); } }
    }
    public class GUIStyleState { public Color textColor { get; set; } = Color.black; public Texture2D background { get; set; } }
    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
        public string text { get; set; } = "";
        public string tooltip { get; set; } = "";
        public Texture image { get; set; }
        public static GUIContent none { get { return new GUIContent(""); } }
    }
    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
    }
    /// <summary>Immediate-mode GUI: no OnGUI calls are made here; these calls draw nothing and report no clicks.</summary>
    public static class GUI
    {
        static GUISkin s_Skin;
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); } set { s_Skin = value; } }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
    }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public char character { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool command { get; set; }
        public void Use() { type = EventType.Used; }
    }

    public struct UICharInfo { public Vector2 cursorPos; public float charWidth; }
    public struct UILineInfo { public int startCharIdx; public int height; public float topY; public float leading; }
    public struct TextGenerationSettings
    {
        public Font font; public Color color; public int fontSize; public float lineSpacing; public bool richText; public float scaleFactor;
        public FontStyle fontStyle; public TextAnchor textAnchor; public bool alignByGeometry; public bool resizeTextForBestFit;
        public int resizeTextMinSize; public int resizeTextMaxSize; public bool updateBounds; public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow; public Vector2 generationExtents; public Vector2 pivot; public bool generateOutOfBounds;
    }
    /// <summary>Text measurement estimate (no font rasterizer): half the font size per character.</summary>
    public sealed class TextGenerator
    {
        int m_Chars;
        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { m_Chars = initialCapacity; }
        public int vertexCount { get { return m_Chars * 4; } }
        public int fontSizeUsedForBestFit { get; private set; }
        public Rect rectExtents { get; private set; }
        public IList<UICharInfo> characters { get { var l = new List<UICharInfo>(); for (int i = 0; i < m_Chars; i++) l.Add(new UICharInfo()); return l; } }
        public IList<UILineInfo> lines { get { return m_Chars > 0 ? new List<UILineInfo> { new UILineInfo() } : new List<UILineInfo>(); } }
        public IList<UIVertex> verts { get { return new List<UIVertex>(); } }
        public float GetPreferredWidth(string str, TextGenerationSettings settings) { return (str?.Length ?? 0) * settings.fontSize * 0.5f; }
        public float GetPreferredHeight(string str, TextGenerationSettings settings) { return ((str ?? "").Split('\n').Length) * settings.fontSize * 1.15f * Math.Max(1f, settings.lineSpacing); }
        public bool Populate(string str, TextGenerationSettings settings) { m_Chars = str?.Length ?? 0; fontSizeUsedForBestFit = settings.fontSize; rectExtents = new Rect(0f, 0f, GetPreferredWidth(str, settings), GetPreferredHeight(str, settings)); return true; }
    }

    public struct Display { public static Display main { get { return new Display(); } } public int systemWidth { get { return Screen.width; } } public int systemHeight { get { return Screen.height; } } }
}

namespace UnityEngine.Audio
{
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
}

namespace UnityEngine.Sprites
{
    /// <summary>Sprite geometry helpers computed from the sprite's rect, border and texture size.</summary>
    public static class DataUtility
    {
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return Vector4.zero;
            var r = sprite.rect; var b = sprite.border; float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4((r.x + b.x) / w, (r.y + b.y) / h, (r.xMax - b.z) / w, (r.yMax - b.w) / h);
        }
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return Vector4.zero;
            var r = sprite.rect; float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(r.x / w, r.y / h, r.xMax / w, r.yMax / h);
        }
        public static Vector4 GetPadding(Sprite sprite) { return Vector4.zero; }
        public static Vector2 GetMinSize(Sprite sprite) { return sprite == null ? Vector2.zero : new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w); }
    }
}
