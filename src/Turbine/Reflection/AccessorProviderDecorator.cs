using System;
using System.Collections.Generic;
using System.Reflection;

namespace Turbine.Reflection
{
    /// <summary>
    /// Serves as a base implementation for a decorator for <see cref="IAccessorProvider"/>.
    /// </summary>
    public abstract class AccessorProviderDecorator : IAccessorProvider
    {
        /// <summary>
        /// Gets the base accessor provider.
        /// </summary>
        /// <value>
        /// The base accessor provider.
        /// </value>
        public IAccessorProvider BaseAccessorProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessorProviderDecorator"/> class.
        /// </summary>
        /// <param name="baseAccessorProvider">The base accessor provider.</param>
        public AccessorProviderDecorator(IAccessorProvider baseAccessorProvider)
        {
            // Every call is forwarded to the base provider, so a null base provider is rejected up
            // front.
            Guard.Argument.IsNotNull(baseAccessorProvider, nameof(baseAccessorProvider));

            BaseAccessorProvider = baseAccessorProvider;
        }

        /// <summary>
        /// Gets the element accessor for getting and setting elements.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>
        /// An <see cref="IElementAccessor"/> for the specified instance.
        /// </returns>
        public virtual IElementAccessor GetElementAccessor(object instance)
        {
            // Virtual members forward unchanged; subclasses override them to intercept lookups.
            return BaseAccessorProvider.GetElementAccessor(instance);
        }

        /// <summary>
        /// Gets the property accessor for the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// An <see cref="IPropertyAccessor" /> for the specified instance.
        /// </returns>
        public virtual IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            return BaseAccessorProvider.GetPropertyAccessor(instance, propertyName, flags);
        }

        /// <summary>
        /// Gets the property accessor by type.
        /// </summary>
        /// <param name="instanceType">Type of the instance.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// An <see cref="IPropertyAccessor" /> for the specified type.
        /// </returns>
        public virtual IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            // Null results are passed through unchanged, and callers must treat null as no
            // accessor.
            return BaseAccessorProvider.GetPropertyAccessorByType(instanceType, propertyName, flags);
        }

        /// <summary>
        /// Gets the properties accessible by the <see cref="IPropertyAccessor"/>.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// A collection of the registered properties.
        /// </returns>
        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            // Not virtual, so a subclass cannot override it and property listings go straight to
            // the base provider.
            return BaseAccessorProvider.GetProperties(instance, flags);
        }

        /// <summary>
        /// Gets the properties accessible by the <see cref="IPropertyAccessor"/>.
        /// </summary>
        /// <param name="instanceType">Type of the instance.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// A collection of the registered properties.
        /// </returns>
        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            // Also not virtual, like GetProperties.
            return BaseAccessorProvider.GetPropertiesByType(instanceType, flags);
        }
    }
}
