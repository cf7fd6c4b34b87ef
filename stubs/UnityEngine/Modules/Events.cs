// Stands in for the Unity engine (UnityEngine.Events): UnityEvent and UnityAction. Only runtime listeners exist
// (persistent listeners come from scene files, which this player has none of).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);


    [Serializable]
    public abstract class UnityEventBase : ISerializationCallbackReceiver
    {
        [NonSerialized] readonly List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
        /// <summary>
        /// Only the last matching call is removed, whereas Unity's RemoveListener removes every
        /// matching one.
        /// </summary>
        protected void RemoveCall(Delegate call) { int i = m_Calls.LastIndexOf(call); if (i >= 0) m_Calls.RemoveAt(i); }
        protected void InvokeCalls(params object[] args)
        {
            foreach (var call in m_Calls.ToArray())
            {
                // An exception from a listener is logged and the loop goes on. In Unity it
                // propagates out of Invoke and the remaining listeners are not called.
                try { call.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
        internal int CallCount { get { return m_Calls.Count; } }

        public void RemoveAllListeners() { m_Calls.Clear(); }
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeCalls(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokeCalls(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeCalls(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeCalls(arg0, arg1, arg2); }
    }
}
