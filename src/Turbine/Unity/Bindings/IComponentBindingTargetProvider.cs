namespace Turbine.Unity.Bindings
{
    using System;
    using System.Collections.Generic;
    using Turbine.Bindings;
    using Turbine.Logging;
    using Turbine.Reflection;

    /// <summary>
    /// A provider of <see cref="IBindingTarget"/> instances.
    /// </summary>
    public interface IComponentBindingTargetProvider
    {
        /// <summary>
        /// Gets the set of all <see cref="IBindingTarget"/> instances for the given <paramref name="componentType"/>.
        /// </summary>
        /// <param name="componentType"></param>
        /// <returns></returns>
        IEnumerable<IBindingTarget> GetBindingTargets(Type componentType);

        /// <summary>
        /// Gets the <see cref="IBindingTarget"/> instance for the given <paramref name="componentType"/> at the specified <paramref name="propertyName"/>.
        /// </summary>
        /// <remarks>
        /// This function will return <c>null</c> if the specified property name doesn't exist for the <paramref name="componentType"/>.
        /// </remarks>
        /// <param name="componentType">The type that the returned <see cref="IBindingTarget"/> instance belongs to.</param>
        /// <param name="propertyName">The name of the property that the <see cref="IBindingTarget"/> instance accesses.</param>
        /// <returns>Returns an instance of <see cref="IBindingTarget"/> that accesses the <see cref="System.Reflection.PropertyInfo"/> or <c>null</c> if the property doesn't exist for the specified <paramref name="componentType"/>.</returns>
        IBindingTarget GetBindingTarget(Type componentType, string propertyName);
    }
}
