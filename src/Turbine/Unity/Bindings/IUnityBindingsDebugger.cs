namespace Turbine.Unity.Bindings
{
    using System.Collections.Generic;
    using Turbine.Collections;
    using Turbine.ComponentModel;
    using Turbine.Bindings;

    /// <summary>
    /// Debugger for the Unity bindings engine. This class should not be accessed directly from application code; it is designed to be accessed internally by Unity.
    /// </summary>
    public interface IUnityBindingsDebugger
    {
        /// <summary>
        /// Gets the set of <see cref="BindingWatchEntry"/> instances corresponding to the watched bindings of the bindings engine.
        /// </summary>
        IList<BindingWatchEntry> WatchedBindings { get; }

        /// <summary>
        /// Watches the specified binding. The watch is based on the equality comparisons of the given <see cref="KeyValuePair{TKey, TValue}"/> of <see cref="Bindings"/> and <see cref="BindingDescription"/>.
        /// </summary>
        void Watch(Bindings bindingsComponent, BindingDescription bindingDescription);

        /// <summary>
        /// Unwatches the specified binding. The watch is based on the equality comparisons of the given <see cref="KeyValuePair{TKey, TValue}"/> of <see cref="Bindings"/> and <see cref="BindingDescription"/>.
        /// </summary>
        void Unwatch(Bindings bindingsComponent, BindingDescription bindingDescription);
    }
}
