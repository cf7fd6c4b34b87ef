/*
 * Supplies property accessors only for properties whose declared type is exactly UnityEngine.Font,
 * wrapping each in a FontPropertyAccessor. It returns null for any other property and for every
 * element accessor request. Property enumeration is passed unchanged to the wrapped source
 * provider, which is the only state the class holds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using static Turbine.Guard;
using Turbine.Reflection;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    public class FontAccessorProvider : IAccessorProvider
    {
        public IAccessorProvider SourceProvider
        {
            get;
        }

        public FontAccessorProvider(IAccessorProvider sourceProvider)
        {
            Argument.IsNotNull(sourceProvider, nameof(sourceProvider));
            SourceProvider = sourceProvider;
        }

        public IElementAccessor GetElementAccessor(object instance)
        {
            return null;
        }

        public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            // A null instance yields a null type, which the method below turns into a null
            // accessor.
            return GetPropertyAccessorByType(instance?.GetType(), propertyName, flags);
        }

        public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            if (instanceType == null)
            {
                return null;
            }

            // The property must exist under the given name and binding flags on the runtime type.
            var propInfo = instanceType.GetTypeInfo().GetProperty(propertyName, flags);
            // This is exact type equality, so a property declared as object or as a subclass of
            // Font is not matched and gets null.
            if (propInfo != null && propInfo.PropertyType == typeof(Font))
            {
                return new FontPropertyAccessor(propInfo);
            }

            return null;
        }

        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            return SourceProvider.GetProperties(instance, flags);
        }

        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            return SourceProvider.GetPropertiesByType(instanceType, flags);
        }

    }
}
