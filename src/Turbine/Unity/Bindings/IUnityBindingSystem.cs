namespace Turbine.Unity.Bindings
{
    using System;
    using Turbine.ComponentModel;
    using Turbine.Bindings;

    /// <summary>
    /// Interface to the Unity-specific elements of the Bindings framework.
    /// </summary>
    public interface IUnityBindingSystem : System.IDisposable
    {
        /// <summary>
        /// Gets the <see cref="IComponentBindingTargetProvider"/> instance.
        /// </summary>
        IComponentBindingTargetProvider ComponentBindingTargetProvivder { get; }

        /// <summary>
        /// Gets the <see cref="IUnityBindingsDebugger"/> instance if binding debugging is enabled, or <c>null</c> if it isn't.
        /// </summary>
        /// <remarks>
        /// Binding debugging will increase the memory use of the applications so it should be enabled only in simulator and debug builds.
        /// </remarks>
        IUnityBindingsDebugger BindingsDebugger { get; }
    }
}
