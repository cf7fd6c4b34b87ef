namespace Turbine.Unity.Bindings
{
    using System;
    using Turbine;
    using Turbine.Unity.Bindings;
    using Turbine.Bindings;

    /// <summary>
    /// Default implementation of <see cref="IUnityBindingSystem"/>.
    /// </summary>
    public class UnityBindingSystem : DisposableObject, IUnityBindingSystem
    {
        #region Factory Functions

        /// <summary>
        /// Default instance of <see cref="IUnityBindingSystem"/>.
        /// </summary>
        public static readonly IUnityBindingSystem Default = new UnityBindingSystem();

        /// <summary>
        /// Gets or sets the <see cref="IUnityBindingSystem"/> service locator.
        /// </summary>
        public static Func<IUnityBindingSystem> Locator { get; set; } = () => Default;

        /// <summary>
        /// Gets the current <see cref="IUnityBindingSystem"/> instance.
        /// </summary>
        public static IUnityBindingSystem Current => UnityBindingSystem.Locator?.Invoke();

        #endregion

        #region IUnityBindingSystem

        /// <inheritdoc/>
        public IComponentBindingTargetProvider ComponentBindingTargetProvivder { get; }

        /// <inheritdoc/>
        public IUnityBindingsDebugger BindingsDebugger { get; }

        /// <summary>
        /// Constructs a new instance of <see cref="UnityBindingSystem"/>.
        /// </summary>
        /// <param name="componentBindingTargetsProvider">The <see cref="IComponentBindingTargetProvider"/> instance to use. Defaults to <see cref="ComponentBindingTargetProvider"/>.</param>
        /// <param name="bindingsDebugger">The <see cref="IUnityBindingsDebugger"/> instance to use, pass null to disable debugging. Debugging allocates memory and should be disabled in retail builds to prevent excessive memory allocation.</param>
        public UnityBindingSystem(IComponentBindingTargetProvider componentBindingTargetsProvider = null, IUnityBindingsDebugger bindingsDebugger = null)
        {
            // With no provider given, the reflection-based provider with its per-type cache is
            // used.
            this.ComponentBindingTargetProvivder = componentBindingTargetsProvider ?? new ComponentBindingTargetProvider();
            // A null debugger turns binding debugging off, and BindingsDebugger then returns null.
            this.BindingsDebugger = bindingsDebugger;
        }

        #endregion

        #region IDisposable

        /// <inheritdoc/>
        protected override void OnDisposed()
        {
            (this.ComponentBindingTargetProvivder as IDisposable)?.Dispose();
            (this.BindingsDebugger as IDisposable)?.Dispose();
            // Both parts are disposed only when they implement IDisposable. An injected provider
            // or debugger is disposed here too, even though it was passed in.
            base.OnDisposed();
        }

        #endregion
    }
}
