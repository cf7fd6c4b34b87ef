// Stands in for the Unity engine (UnityEngine.CoreModule): Object, GameObject, Component, Behaviour, MonoBehaviour.
// Objects live in this process only; the lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy) is driven as Unity
// drives it, and the frame loop is UnityEngine.UnityPlayerLoop (Core/PlayerLoop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    /// <summary>Base of every engine object. A destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = -Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        [SerializeField] string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { if (other != null && !(other is Object)) return false; return this == (Object)other; }
        public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, y)) return true;
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return false;
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }

        // ---- creation -------------------------------------------------------------------------------------------
        public static T Instantiate<T>(T original) where T : Object { return (T)EngineCloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)EngineCloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)EngineCloner.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)EngineCloner.Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)EngineCloner.Clone(original, parent, true, position, rotation); }
        public static Object Instantiate(Object original) { return EngineCloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return EngineCloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return EngineCloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineCloner.Clone(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return EngineCloner.Clone(original, parent, true, position, rotation); }

        // ---- destruction ----------------------------------------------------------------------------------------
        /// <summary>Destroys the object at the end of the current frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            UnityPlayerLoop.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored here, so asset objects are destroyed like any
        /// other, whereas Unity refuses to destroy an asset with an error unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { EngineLifecycle.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            EngineScenes.MoveRoot(go.transform.root.gameObject, EngineScenes.DontDestroyScene);
        }

        // ---- queries --------------------------------------------------------------------------------------------
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (IsNull(go) || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) result.Add(c);
            }
            return result.ToArray();
        }
    }

    /// <summary>A game object: a transform, a list of components, an active flag, a name, a tag and a layer.</summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal EngineSceneData m_Scene;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, (Type[])null) { }
        public GameObject(string name, params Type[] components) : this(name, true, components) { }

        internal GameObject(string name, bool withTransform, Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            s_All.Add(this);
            if (withTransform)
            {
                bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
                m_Transform = rect ? new RectTransform() : new Transform();
                m_Transform.m_GameObject = this;
                m_Components.Add(m_Transform);
                EngineScenes.AddRoot(this, EngineScenes.SceneForNewObjects);
            }
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws a UnityException when
        /// the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; }
        /// <summary>
        /// Any integer is stored as the layer here, whereas Unity accepts only layers 0 to 31 and
        /// logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (var t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                    if (t.m_Parent == null && t.m_GameObject.m_IsAsset) return false;
                }
                return true;
            }
        }
        public Scene scene { get { var root = m_Transform.root.gameObject; return new Scene(root.m_Scene); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool parentActive = m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (parentActive) EngineLifecycle.ActivationChanged(this, value);
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        /// <summary>
        /// A plain string comparison, so an undefined tag simply gives false here, while Unity logs
        /// an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        // ---- components -----------------------------------------------------------------------------------------
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>
        /// No check for DisallowMultipleComponent is made here, so a second instance is always
        /// added, whereas Unity refuses to add a duplicate of such a component.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null && !(rt.IsAbstract)) AddComponent(rt);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) return EngineLifecycle.SwapToRectTransform(this);
                return m_Transform;
            }
            var component = EngineLifecycle.Create(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            EngineLifecycle.Attached(component);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return Components(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Components(typeof(T)).Cast<T>()); }
        public Component[] GetComponents(Type type) { return Components(type).ToArray(); }
        internal IEnumerable<Component> Components(Type type) { return m_Components.Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToList(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(InChildren(typeof(T), includeInactive).Cast<T>()); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(type, includeInactive).ToArray(); }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return InParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return InParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(InParent(typeof(T), includeInactive).Cast<T>()); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return InParent(type, includeInactive).ToArray(); }

        internal List<Component> InChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            void Walk(Transform t)
            {
                var go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) return;
                result.AddRange(go.Components(type));
                foreach (var child in t.m_Children.ToArray()) Walk(child);
            }
            Walk(m_Transform);
            return result;
        }
        internal List<Component> InParent(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) result.AddRange(t.m_GameObject.Components(type));
            return result;
        }

        // ---- messages -------------------------------------------------------------------------------------------
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored here, so a missing receiver passes silently, while
            // Unity logs an error when RequireReceiver is set and no script has the method.
            foreach (var c in m_Components.OfType<MonoBehaviour>().ToArray()) EngineMessages.Send(c, methodName, value, true);
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // As with SendMessage, options is ignored here and no error is raised when nothing in
            // the hierarchy receives the message.
            foreach (var c in InChildren(typeof(MonoBehaviour), false).ToArray()) EngineMessages.Send((MonoBehaviour)c, methodName, parameter, true);
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in InParent(typeof(MonoBehaviour), false).ToArray()) EngineMessages.Send((MonoBehaviour)c, methodName, value, true);
        }

        // ---- finding --------------------------------------------------------------------------------------------
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string path = name.TrimStart('/');
            string first = path.Split('/')[0], rest = path.Length > first.Length ? path.Substring(first.Length + 1) : null;
            foreach (var go in s_All.ToArray())
            {
                if (IsNull(go) || !go.activeInHierarchy) continue;
                if (name.StartsWith("/") && go.m_Transform.m_Parent != null) continue;
                if (rest == null) { if (go.name == name) return go; continue; }
                if (go.name != first) continue;
                var t = go.m_Transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return s_All.Where(go => !IsNull(go) && go.activeInHierarchy && go.tag == tag).ToArray();
        }

        /// <summary>
        /// Only a MeshFilter and a MeshRenderer are added here, with no mesh assigned and no
        /// collider, whereas Unity assigns the built-in mesh and adds a matching collider, such as
        /// a BoxCollider for a cube.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    /// <summary>Something attached to a game object.</summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.m_Transform; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type t) { return m_GameObject.GetComponentInChildren(t); }
        public Component GetComponentInChildren(Type t, bool includeInactive) { return m_GameObject.GetComponentInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(t, includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return m_GameObject.GetComponentInParent<T>(includeInactive); }
        public Component GetComponentInParent(Type t) { return m_GameObject.GetComponentInParent(t); }
        public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInParent(includeInactive, results); }
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) { return m_GameObject.GetComponentsInParent(t, includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessageUpwards(methodName, value, options); }
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) EngineLifecycle.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    /// <summary>A script. Messages (Awake, OnEnable, Start, Update, ...) are found by name, as Unity does.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_EnableSent, m_Started, m_StartQueued;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines -----------------------------------------------------------------------------------------
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineCoroutines.Start(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var result = EngineMessages.Invoke(this, methodName, value, value != null) as IEnumerator;
            if (result == null) return null;
            var c = StartCoroutine(result);
            if (c != null) c.m_MethodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineCoroutines.Stop(routine); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in m_Coroutines.ToArray()) if (c.m_Routine == routine) EngineCoroutines.Stop(c); }
        public void StopCoroutine(string methodName) { foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) EngineCoroutines.Stop(c); }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) EngineCoroutines.Stop(c); }

        // ---- invoke ---------------------------------------------------------------------------------------------
        public void Invoke(string methodName, float time) { UnityPlayerLoop.ScheduleInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { UnityPlayerLoop.ScheduleInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { UnityPlayerLoop.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { UnityPlayerLoop.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return UnityPlayerLoop.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return UnityPlayerLoop.IsInvoking(this, methodName); }
    }

    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } public MissingReferenceException() { } }
    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } public UnityException(string message, Exception inner) : base(message, inner) { } }
}
