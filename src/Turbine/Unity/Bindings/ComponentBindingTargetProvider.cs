namespace Turbine.Unity.Bindings
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Turbine.Bindings;
    /// <summary>
    /// Implementation of <see cref="IComponentBindingTargetProvider"/> that uses .NET reflection to determine component accessors.
    /// </summary>
    public class ComponentBindingTargetProvider : IComponentBindingTargetProvider
    {
        #region IComponentBindingTargetProvider

        /// <inheritdoc/>
        public IEnumerable<IBindingTarget> GetBindingTargets(Type componentType)
        {
            // Callers get the cached list itself, so enumerating it reflects the same instances
            // every later lookup for this type returns.
            return this.GetBindingTargetsInternal(componentType);
        }

        private IList<IBindingTarget> GetBindingTargetsInternal(Type componentType)
        {
            // If we have the accessors cached for this type then return them
            IList<IBindingTarget> value;
            // The cache is a plain dictionary with no locking, so concurrent first lookups for the
            // same type can both build a list and the last write wins.
            if (this.bindingTargetsByType.TryGetValue(componentType, out value))
                return value;

            // Otherwise we'll need to parse out the accessors and store them in the cache
            value = CreateBindingsTargetsForType(componentType);
            // Each type is reflected over once; later calls for the same type reuse these targets
            // instead of registering new ones.
            this.bindingTargetsByType[componentType] = value;

            return value;
        }

        /// <inheritdoc/>
        public IBindingTarget GetBindingTarget(Type componentType, string propertyName)
        {
            var bindingTargets = this.GetBindingTargetsInternal(componentType);

            for (var i = 0; i < bindingTargets.Count; ++i)
            {
                // The cast holds because every entry in the cache comes from
                // CreateBindingsTargetsForType, which only creates ComponentPropertyBindingTarget
                // instances.
                var bindingTarget = (ComponentPropertyBindingTarget)bindingTargets[i];
                // The name match is ordinal and case-sensitive, and a null propertyName throws
                // here rather than returning null.
                if (bindingTarget.PropertyName.Equals(propertyName))
                    return bindingTarget;
            }

            // A missing property gives null, as the interface promises, and does not throw.
            return null;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Creates a set of <see cref="IBindingTarget"/> instances for each visible instance <see cref="System.Reflection.PropertyInfo"/> member of the specified <paramref name="componentType"/>.
        /// </summary>
        /// <param name="componentType">The type of the <see cref="MonoBehaviour"/> for which to create <see cref="IBindingTarget"/> instances.</param>
        /// <returns>The <see cref="IBindingTarget"/> instances created for the specified <paramref name="componentType"/>.</returns>
        public static IList<IBindingTarget> CreateBindingsTargetsForType(Type componentType)
        {
            // Only public instance properties are picked up, including inherited ones; static and
            // non-public properties never become targets.
            var propertyInfos = componentType.GetProperties(BindingFlags);

            // Register throws BindingException for any property the accessor provider cannot
            // resolve, so one unresolvable property makes the whole type fail.
            return propertyInfos.Select(propertyInfo =>
                (IBindingTarget)ComponentPropertyBindingTarget.Register(componentType, propertyInfo.Name, BindingFlags)).ToList();
        }

        #endregion

        #region Fields

        private IDictionary<Type, IList<IBindingTarget>> bindingTargetsByType = new Dictionary<Type, IList<IBindingTarget>>();

        #endregion

        #region Member Data

        /// <summary>
        /// Binding flags to use.
        /// </summary>
        private const System.Reflection.BindingFlags BindingFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

        #endregion
    }
}
