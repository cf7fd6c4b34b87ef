namespace Turbine.Unity.Bindings
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Turbine.Bindings;
    using static Turbine.Guard;
    /// <summary>
    /// Extension methods for <see cref="IComponentBindingTargetProvider"/>.
    /// </summary>
    public static class IComponentBindingTargetProvivderExtensions
    {
        /// <summary>
        /// Gets the set of all <see cref="IBindingTarget"/> instances for the specified <paramref name="registry"/> and given <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IEnumerable<IBindingTarget> GetBindingTargets<T>(this IComponentBindingTargetProvider registry) where T : UnityEngine.Component
        {
            // The generic constraint is UnityEngine.Component, so Unity component
            // types can be used as T here.
            Argument.IsNotNull(registry, "registry");

            return registry.GetBindingTargets(typeof(T));
        }

        /// <summary>
        /// Gets the <see cref="IBindingTarget"/> instance for the specified <paramref name="registry"/> and given <typeparamref name="TComponentType"/> at the specified <paramref name="propertyName"/>.
        /// </summary>
        /// <remarks>
        /// This function will return <c>null</c> if the specified property name doesn't exist for the <typeparamref name="TComponentType"/>.
        /// </remarks>
        /// <param name="propertyName">The name of the property that the <see cref="IBindingTarget"/> instance accesses.</param>
        /// <typeparam name="TComponentType">The type that the returned <see cref="IBindingTarget"/> instance belongs to.</typeparam>
        /// <returns>Returns an instance of <see cref="IBindingTarget"/> that accesses the <see cref="System.Reflection.PropertyInfo"/> or <c>null</c> if the property doesn't exist for the specified <typeparamref name="TComponentType"/>.</returns>
        public static IBindingTarget GetBindingTarget<TComponentType>(this IComponentBindingTargetProvider registry, string propertyName) where TComponentType : UnityEngine.Component
        {
            Argument.IsNotNull(registry, "registry");

            // A null result means the property is not found on any provider.
            return registry.GetBindingTarget(typeof(TComponentType), propertyName);
        }
    }
}
