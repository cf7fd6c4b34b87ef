namespace Turbine.Unity.Bindings
{
    using Turbine.Bindings;
    using Turbine.Collections;
    using UnityEngine;

    /// <summary>
    /// Update bindings context that carries the Unity data context stacks.
    /// </summary>
    public class UnityUpdateBindingsContext : UpdateBindingsContext
    {
        /// <summary>
        /// Gets a stack of game object instances that are the sources of the data context values.
        /// </summary>
        public ListStack<GameObject> DataContextSourceStack { get; } = new ListStack<GameObject>(32);

        /// <summary>
        /// Gets a stack of objects used as data context values.
        /// </summary>
        public ListStack<object> DataContextStack { get; } = new ListStack<object>(32);
    }
}
