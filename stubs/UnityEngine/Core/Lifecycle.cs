// Stands in for the Unity engine (UnityEngine.CoreModule): the engine's side of the object lifecycle. Messages are
// looked up by name on the script's class (public or not, also in base classes) and called as Unity calls them;
// an exception thrown by a message is logged and the engine goes on. Object.Instantiate's clone lives here too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineMessages
    {
        static readonly Dictionary<(Type, string, bool), MethodInfo> s_Cache = new Dictionary<(Type, string, bool), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The script's method <paramref name="name"/> taking no parameter, or (when <paramref name="withArg"/>)
        /// one parameter or none, as Unity matches messages; the most derived class's declaration wins.</summary>
        internal static MethodInfo Find(Type type, string name, bool withArg = false)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name, withArg), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    m = t.GetMethods(Flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= (withArg ? 1 : 0))
                        .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                    if (m != null) break;
                }
                s_Cache[(type, name, withArg)] = m;
                return m;
            }
        }

        /// <summary>Calls a message; returns what it returned. Exceptions are logged.</summary>
        internal static object Invoke(MonoBehaviour target, string name, object arg, bool hasArg)
        {
            var m = Find(target.GetType(), name, hasArg);
            if (m == null) return null;
            var ps = m.GetParameters();
            try
            {
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": " + e.Message);
                return null;
            }
        }

        internal static void Send(MonoBehaviour target, string name) { Invoke(target, name, null, false); }
        internal static void Send(MonoBehaviour target, string name, object arg, bool hasArg) { Invoke(target, name, arg, hasArg); }

        internal static void SendToObject(GameObject go, string name)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
                if (mb.m_Awoken && !mb.m_Destroyed && Find(mb.GetType(), name) != null) Send(mb, name);
        }
        internal static void SendToSubtree(Transform t, string name)
        {
            SendToObject(t.m_GameObject, name);
            foreach (var c in t.m_Children.ToArray()) SendToSubtree(c, name);
        }
    }

    internal static class EngineLifecycle
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

        internal static Component Create(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return (Component)(ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type));
        }

        /// <summary>A component was just put on a game object: Awake/OnEnable now if the object is active.</summary>
        internal static void Attached(Component component)
        {
            var mb = component as MonoBehaviour;
            if (mb == null) return;
            s_Behaviours.Add(mb);
            if (mb.m_GameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                EngineMessages.Send(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_EnableSent && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnableSent = true;
                EngineMessages.Send(mb, "OnEnable");
                if (!mb.m_Started) UnityPlayerLoop.QueueStart(mb);
            }
        }

        static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.m_EnableSent)
            {
                mb.m_EnableSent = false;
                EngineMessages.Send(mb, "OnDisable");
            }
            if (stopCoroutines) mb.StopAllCoroutines();
        }

        /// <summary>The object's activeInHierarchy changed to <paramref name="active"/>: walk its active subtree.</summary>
        internal static void ActivationChanged(GameObject go, bool active)
        {
            var objects = new List<GameObject>();
            void Collect(Transform t, bool root)
            {
                if (!root && !t.m_GameObject.m_ActiveSelf) return;
                objects.Add(t.m_GameObject);
                foreach (var c in t.m_Children) Collect(c, false);
            }
            Collect(go.m_Transform, true);
            foreach (var o in objects)
                foreach (var mb in o.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (active) { if (o.activeInHierarchy) Wake(mb); }
                    else Sleep(mb, true);
                }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Wake(mb); else Sleep(mb, false);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t) DestroyGameObject(t.gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var subtree = new List<GameObject>();
            void Collect(Transform t) { subtree.Add(t.m_GameObject); foreach (var c in t.m_Children) Collect(c); }
            Collect(go.m_Transform);
            foreach (var o in subtree)
                foreach (var mb in o.m_Components.OfType<MonoBehaviour>().ToArray()) Sleep(mb, true);
            foreach (var o in subtree)
                foreach (var mb in o.m_Components.OfType<MonoBehaviour>().ToArray())
                    if (mb.m_Awoken && !mb.m_Destroyed) EngineMessages.Send(mb, "OnDestroy");
            var parent = go.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.m_Transform);
            else EngineScenes.RemoveRoot(go);
            foreach (var o in subtree)
            {
                foreach (var c in o.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour mb) { UnityPlayerLoop.CancelInvoke(mb, null); }
                }
                o.m_Destroyed = true;
                GameObject.s_All.Remove(o);
            }
            if (parent != null) EngineMessages.SendToObject(parent.m_GameObject, "OnTransformChildrenChanged");
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Sleep(mb, true);
                if (mb.m_Awoken) EngineMessages.Send(mb, "OnDestroy");
                UnityPlayerLoop.CancelInvoke(mb, null);
            }
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }

        /// <summary>Unity replaces a game object's Transform by a RectTransform when one is added.</summary>
        internal static RectTransform SwapToRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var c in rt.m_Children) c.m_Parent = rt;
            rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }
    }

    /// <summary>Object.Instantiate: copies a hierarchy as Unity's serializer does (serialized fields only, values
    /// deep-copied, references to objects inside the copied hierarchy pointed at their copies).</summary>
    internal static class EngineCloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var copy = CloneGameObject(srcGo, map);
                copy.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray()) CopyFields(pair.Key, pair.Value, map);
                foreach (var pair in map) if (pair.Value is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
                var t = copy.m_Transform;
                if (parent != null)
                {
                    EngineScenes.RemoveRoot(copy);
                    t.m_Parent = parent;
                    parent.m_Children.Add(t);
                    if (worldPositionStays && !position.HasValue)
                    {
                        var src = srcGo.m_Transform;
                        t.position = src.position; t.rotation = src.rotation;
                    }
                }
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
                if (copy.activeInHierarchy) EngineLifecycle.ActivationChanged(copy, true);
                return original is GameObject ? copy : map[original];
            }
            // This path calls no ISerializationCallbackReceiver method. When Unity instantiates
            // such an object, for example a ScriptableObject, it calls OnBeforeSerialize on the
            // original and OnAfterDeserialize on the copy.
            var clone = CloneObject(original);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false, null);
            go.tag = src.tag; go.layer = src.layer; go.m_ActiveSelf = src.m_ActiveSelf; go.isStatic = src.isStatic;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                if (c is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
                var nc = c is Transform ? (c is RectTransform ? new RectTransform() : new Transform()) : EngineLifecycle.Create(c.GetType());
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                if (nc is Transform nt) go.m_Transform = nt;
                if (nc is MonoBehaviour mb) EngineLifecycle.s_Behaviours.Add(mb);
                map[c] = nc;
            }
            EngineScenes.AddRoot(go, EngineScenes.SceneForNewObjects);
            foreach (var child in src.m_Transform.m_Children)
            {
                var cg = CloneGameObject(child.m_GameObject, map);
                EngineScenes.RemoveRoot(cg);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static Object CloneObject(Object src)
        {
            var map = new Dictionary<Object, Object>();
            var ctor = src.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var copy = (Object)(ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(src.GetType()));
            map[src] = copy;
            CopyFields(src, copy, map);
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                if (f.DeclaringType == typeof(Object) && f.Name == "m_Name") continue;
                if (TryCopy(f.GetValue(src), f.FieldType, map, 0, out var v)) f.SetValue(dst, v);
            }
        }

        static bool TryCopy(object value, Type declared, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = null;
            // A null class, array or List field stays null in the copy. Unity's serializer gives a
            // new instance for a null [Serializable] class field and an empty array or list for a
            // null one.
            if (value == null) return !declared.IsValueType;
            if (value is Object o) { result = map.TryGetValue(o, out var mapped) ? mapped : o; return true; }
            // The copy takes the value's runtime type, so a derived instance held in a base-typed
            // field stays derived. Unity's serializer, without SerializeReference, copies by the
            // field's declared type.
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) { result = value; return true; }
            if (depth > 10) return false;
            if (type.IsArray)
            {
                var arr = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (TryCopy(arr.GetValue(i), type.GetElementType(), map, depth + 1, out var e)) copy.SetValue(e, i);
                result = copy; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                var copy = (IList)Activator.CreateInstance(type);
                var et = type.GetGenericArguments()[0];
                foreach (var item in list) { TryCopy(item, et, map, depth + 1, out var e); copy.Add(e); }
                result = copy; return true;
            }
            // Any other struct is copied whole as boxed, [Serializable] or not, non-serialized
            // fields included. Object references inside it are not remapped and keep pointing at
            // the originals. Unity's serializer copies only the serialized fields of
            // [Serializable] custom structs and remaps such references to their copies.
            if (type.IsValueType) { result = value; return true; }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                if (typeof(Delegate).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)) return false;
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                object copy;
                try { copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type); }
                catch (Exception) { return false; }
                CopyFields(value, copy, map);
                result = copy; return true;
            }
            return false;
        }
    }
}
