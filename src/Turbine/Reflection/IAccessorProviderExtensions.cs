using System.Reflection;
using Turbine.Reflection;

namespace Turbine.Reflection
{
    /// <summary>
    /// Convenience overloads that fix the binding flags to public instance members, so static and
    /// non-public properties are never found through them.
    /// </summary>
    public static class IAccessorProviderExtensions
    {
        /// <summary>
        ///     Gets an <see cref="IPropertyAccessor" /> for a named property on a specific object.
        /// </summary>
        /// <param name="accessorProvider">The <see cref="IAccessorProvider"/>.</param>
        /// <param name="instance">The object to provide a <see cref="IPropertyAccessor"/> for.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>
        ///     An <see cref="IPropertyAccessor" />.
        /// </returns>
        /// <remarks>
        ///    This method only supports public instance properties.
        /// </remarks>
        public static IPropertyAccessor GetPropertyAccessor(this IAccessorProvider accessorProvider, object instance, string propertyName)
        {
            // Only the provider is checked here; null instance, type or name handling is left to
            // the provider.
            Guard.Argument.IsNotNull(accessorProvider, "accessorProvider");

            // With ReflectionAccessorProvider, a null instance or name returns null rather than
            // throwing.
            return accessorProvider.GetPropertyAccessor(instance, propertyName, BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        ///     Gets an <see cref="IPropertyAccessor" /> for a named property on a specific type.
        /// </summary>
        /// <param name="accessorProvider">The <see cref="IAccessorProvider"/>.</param>
        /// <param name="instanceType">The type to provide a <see cref="IPropertyAccessor"/> for.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>
        ///     An <see cref="IPropertyAccessor" />.
        /// </returns>
        /// <remarks>
        ///    This method only supports public instance properties.
        /// </remarks>
        public static IPropertyAccessor GetPropertyAccessorByType(this IAccessorProvider accessorProvider, System.Type instanceType, string propertyName)
        {
            Guard.Argument.IsNotNull(accessorProvider, "accessorProvider");

            // Static properties are excluded by these flags even though the provider can build
            // static accessors.
            return accessorProvider.GetPropertyAccessorByType(instanceType, propertyName, BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
