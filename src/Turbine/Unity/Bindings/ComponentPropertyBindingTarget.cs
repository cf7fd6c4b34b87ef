namespace Turbine.Unity.Bindings
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Turbine.ComponentModel;
    using Turbine.Bindings;
    using Turbine.Logging;
    using Turbine.Reflection;

    /// <summary>
    /// Accessor for a component on any game object.
    /// </summary>
    public class ComponentPropertyBindingTarget : PropertyBindingTarget
    {
        #region Logging

        /// <summary>
        /// Gets the logger to use.
        /// </summary>
        protected static ILogger Logger
        {
            // Resolution order is the service provider's ILogManager, then LogManager.Current,
            // then a null-logger manager. The null-conditional call guards the case where none
            // resolves.
            get
            {
                // This can incur a performance penalty each call, in which case the call should be cached locally.
                var logManager = ServiceProvider.Current?.GetService<ILogManager>() ?? LogManager.Current ?? LogManager<NullLogger>.Instance;
                return logManager?.GetLogger<ComponentPropertyBindingTarget>();
            }
        }

        #endregion

        #region Factory Functions

        /// <summary>
        /// Create an <see cref="IPropertyAccessor"/> for the specified <typeparamref name="TComponentType"/>, <paramref name="propertyName"/>, and <paramref name="bindingFlags"/>.
        /// </summary>
        /// <typeparam name="TComponentType">The component type of the <see cref="IPropertyAccessor"/> instance.</typeparam>
        /// <param name="propertyName">The name of the property which to access.</param>
        /// <param name="bindingFlags">The binding flags with which to access the property. Defaults to <see cref="BindingFlags.Public"/> and <see cref="BindingFlags.Instance"/>.</param>
        /// <returns>The registered instance of <see cref="ComponentPropertyBindingTarget"/>.</returns>
        public static ComponentPropertyBindingTarget Register<TComponentType>(string propertyName, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
        {
            // Component index 0 is the first component of this type on the game object.
            return Register(typeof(TComponentType), propertyName, 0, bindingFlags);
        }

        /// <summary>
        /// Create an <see cref="IPropertyAccessor"/> for the specified <paramref name="componentType"/>, <paramref name="propertyName"/>, and <paramref name="bindingFlags"/>.
        /// </summary>
        /// <param name="componentType">The component Type of the <see cref="IPropertyAccessor"/> instance.</param>
        /// <param name="propertyName">The name of the property which to access.</param>
        /// <param name="bindingFlags">The binding flags with which to access the property. Defaults to <see cref="BindingFlags.Public"/> and <see cref="BindingFlags.Instance"/>.</param>
        /// <returns>The registered instance of <see cref="ComponentPropertyBindingTarget"/>.</returns>
        public static ComponentPropertyBindingTarget Register(Type componentType, string propertyName, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
        {
            return Register(componentType, propertyName, 0, bindingFlags);
        }

        /// <summary>
        /// Create an <see cref="IPropertyAccessor"/> for the specified <typeparamref name="TComponentType"/>, <paramref name="propertyName"/>, <paramref name="componentIndex"/>, and <paramref name="bindingFlags"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property which to access.</param>
        /// <param name="componentIndex">The index of the component in the gameObject. The index is the index of the component in the result of calling <see cref="GameObject.GetComponents(Type)"/> with <typeparamref name="TComponentType"/>.</param>
        /// <param name="bindingFlags">The binding flags with which to access the property. Defaults to <see cref="BindingFlags.Public"/> and <see cref="BindingFlags.Instance"/>.</param>
        /// <typeparam name="TComponentType">The component Type of the <see cref="IPropertyAccessor"/> instance.</typeparam>
        /// <returns>The registered instance of <see cref="ComponentPropertyBindingTarget"/>.</returns>
        public static ComponentPropertyBindingTarget Register<TComponentType>(string propertyName, int componentIndex, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
        {
            return Register(typeof(TComponentType), propertyName, componentIndex, bindingFlags);
        }

        /// <summary>
        /// Create an <see cref="IPropertyAccessor"/> for the specified <paramref name="componentType"/>, <paramref name="propertyName"/>, <paramref name="componentIndex"/>, and <paramref name="bindingFlags"/>.
        /// </summary>
        /// <param name="componentType">The component Type of the <see cref="IPropertyAccessor"/> instance.</param>
        /// <param name="propertyName">The name of the property which to access.</param>
        /// <param name="componentIndex">The index of the component in the gameObject. The index is the index of the component in the result of calling <see cref="GameObject.GetComponents(Type)"/> with the component type.</param>
        /// <param name="bindingFlags">The binding flags with which to access the property. Defaults to <see cref="BindingFlags.Public"/> and <see cref="BindingFlags.Instance"/>.</param>
        /// <returns>The registered instance of <see cref="ComponentPropertyBindingTarget"/>.</returns>
        public static ComponentPropertyBindingTarget Register(Type componentType, string propertyName, int componentIndex, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
        {
            // Registration needs a live accessor provider. The error is logged before the throw so
            // the failure shows in logs even if the exception is caught.
            if (BindingSystem.Current.AccessorProvider == null)
            {
                var errorMessage = $"Failed to register component property binding target for component \"{componentType.FullName}\", property \"{propertyName}\", component index \"{componentIndex}\", with binding flags \"{bindingFlags}\". No accessor provider is registered for the binding system.";
                Logger.Error(errorMessage);
                throw new BindingException(errorMessage, null);
            }
            // Only the property is resolved here. Which component on a game object is used is
            // settled per call from ComponentIndex.
            var accessor = BindingSystem.Current.AccessorProvider.GetPropertyAccessorByType(componentType, propertyName, bindingFlags);

            if (accessor == null)
            {
                var errorMessage = $"Failed to register component property binding target for component \"{componentType.FullName}\", property \"{propertyName}\", component index \"{componentIndex}\", with binding flags \"{bindingFlags}\". Accessor provider failed to resolve for the specified property.";
                Logger.Error(errorMessage);
                throw new BindingException(errorMessage, null);
            }

            return new ComponentPropertyBindingTarget(componentType, componentIndex, propertyName, accessor);
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the index of the component in the gameObject. The index is the index of the component in the result of calling <see cref="GameObject.GetComponents(Type)"/> at the type of the accessor.
        /// </summary>
        public int ComponentIndex { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance of <see cref="ComponentPropertyBindingTarget"/>.
        /// </summary>
        /// <param name="componentType">The component Type of the <see cref="IPropertyAccessor"/> instance.</param>
        /// <param name="componentIndex">The index of the component in the gameObject. The index is the index of the component in the result of calling <see cref="GameObject.GetComponents(Type)"/> with the component type.</param>
        /// <param name="propertyName">The name of the property which to access.</param>
        /// <param name="propertyAccessor">The <see cref="IPropertyAccessor"/> for the specified <paramref name="componentType"/>.</param>
        protected ComponentPropertyBindingTarget(Type componentType, int componentIndex, string propertyName, IPropertyAccessor propertyAccessor)
            : base(componentType, propertyName, propertyAccessor)
        {
            // The upper bound is not checked here. An index past the number of matching components
            // only fails when the target is accessed.
            Guard.Argument.IsTrue(componentIndex >= 0, "componentIndex", "Component index must be 0 or greater.");
            this.ComponentIndex = componentIndex;
        }

        #endregion

        #region Accessors
        
        /// <summary>
        /// Gets the component specified by the current instance's <see cref="ComponentPropertyBindingTarget.ComponentIndex"/>.
        /// </summary>
        /// <param name="target">The gameObject from which to get the component.</param>
        /// <returns>The retrieved component.</returns>
        private object GetTargetComponent(object target)
        {
            // GetComponents runs on every access, so the component is re-resolved each get, set
            // and change-token call. A target that is not a Component throws a
            // NullReferenceException here.
            return (target as UnityEngine.Component).gameObject.GetComponents(this.OwnerType)[this.ComponentIndex];
        }

        /// <inheritdoc/>
        public override object GetValue(object target)
        {
            return base.GetValue(this.GetTargetComponent(target));
        }

        /// <inheritdoc/>
        public override void SetValue(object target, object value)
        {
            // Before the host exists the value is written directly on the calling thread.
            // Afterwards the write is passed to the main thread, since Unity objects are accessed
            // there.
            if (!MonoBehaviourHost.IsInitialized)
            {
                base.SetValue(this.GetTargetComponent(target), value);
            }
            else
            {
                // The target and value are captured in the closure, and the component lookup also
                // happens inside it, on the main thread.
                MonoBehaviourHost.Instance.InvokeOnMainThread(() => base.SetValue(this.GetTargetComponent(target), value), false);
            }
        }

        #endregion

        #region System.Object

        /// <inheritdoc/>
        public override string ToString()
        {
            // Example: a Text component at index 1 with property "text" prints "Text[1].text".
            return $"{this.OwnerType.Name}[{this.ComponentIndex}].{this.PropertyName}";
        }

        #endregion

        #region Change Notifications

        /// <inheritdoc/>
        public override IChangeToken CreateChangeToken(object target)
        {
            // The change token watches the resolved component, not the game object passed in.
            return base.CreateChangeToken(this.GetTargetComponent(target));
        }

        #endregion
    }
}
