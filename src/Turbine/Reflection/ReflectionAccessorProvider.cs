using System.Reflection;
using Turbine.Reflection;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Turbine.Reflection
{
    /// <summary>
    ///     A <see cref="IAccessorProvider" /> implementation that uses reflection for emitting accessor implementations.
    /// </summary>
    public class ReflectionAccessorProvider : IAccessorProvider
    {
        /// <summary>
        ///     An <see cref="ReflectionAccessorProvider"/>.
        /// </summary>
        public static readonly IAccessorProvider Instance = new ReflectionAccessorProvider();

        /// <summary>
        ///     Gets an <see cref="IPropertyAccessor" /> for a named property on a specific object.
        /// </summary>
        /// <param name="instance">The object to provide a <see cref="IPropertyAccessor"/> for.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        ///     An <see cref="IPropertyAccessor" />.
        /// </returns>
        public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            // Null input yields null instead of an exception, unlike the type-based overload,
            // which guards its argument.
            if (instance == null || propertyName == null)
            {
                return null;
            }

            var instanceType = instance.GetType();

            return GetPropertyAccessorByType(instanceType, propertyName, flags);
        }

        /// <summary>
        ///     Gets an <see cref="IPropertyAccessor" /> for a named property on a specific type.
        /// </summary>
        /// <param name="instanceType">The type to provide a <see cref="IPropertyAccessor"/> for.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        ///     An <see cref="IPropertyAccessor" />.
        /// </returns>
        public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            Guard.Argument.IsNotNull(instanceType, "instanceType");

            // GetProperty throws AmbiguousMatchException when several properties share the name,
            // for example a new property hiding a base one.
            var propertyInfo = instanceType.GetTypeInfo().GetProperty(propertyName, flags);

            if (propertyInfo == null)
            {
                return null;
            }

            // Static-ness is taken from the getter, or from the setter when no getter
            // exists. Non-public accessors are considered as well.
            bool isStatic = (propertyInfo.GetGetMethod(true) ?? propertyInfo.GetSetMethod(true)).IsStatic;

            return isStatic ? new ReflectionStaticPropertyAccessor(propertyInfo) : new ReflectionPropertyAccessor(propertyInfo);
        }

        /// <summary>
        ///     Gets a list of properties on a specific object.
        /// </summary>
        /// <param name="instance">The object to query for properties.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>An enumeration of <see cref="PropertyDescription" />.</returns>
        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            // A null instance passes a null type, which the guard in GetPropertiesByType rejects.
            return this.GetPropertiesByType(instance?.GetType(), flags);
        }

        /// <summary>
        ///     Gets a list of properties for a specific type.
        /// </summary>
        /// <param name="instanceType">The type to query for properties.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>An enumeration of <see cref="PropertyDescription" />.</returns>
        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            Guard.Argument.IsNotNull(instanceType, "instanceType");

            return instanceType.GetTypeInfo().GetProperties(flags).Select(e => new PropertyDescription(e));
        }

        /// <summary>
        ///     Gets an <see cref="IElementAccessor" /> for an instance.
        /// </summary>
        /// <param name="instance">The object to provide a <see cref="IElementAccessor"/> for.</param>
        /// <returns>
        ///     An <see cref="IElementAccessor" />.
        /// </returns>
        public IElementAccessor GetElementAccessor(object instance)
        {
            if (instance == null)
            {
                return null;
            }

            var instanceType = instance.GetType();

            // Arrays use a shared accessor instead of an indexer lookup.
            if (instanceType.IsArray)
            {
                return ArrayElementAccessor.Instance;
            }

            // Only single-parameter indexers are accepted; multi-index types get no accessor.
            var indexer = instanceType.GetIndexer(1 /*parameterCount*/);

            if (indexer == null)
            {
                return null;
            }

            return new ReflectionIndexerElementAccessor(indexer);
        }
    }
}
