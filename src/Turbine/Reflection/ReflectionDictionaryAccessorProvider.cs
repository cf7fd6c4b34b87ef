using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

namespace Turbine.Reflection
{
    /// <summary>
    ///     A <see cref="IAccessorProvider" /> implementation that uses reflection for emitting accessor implementations
    ///     for instances of <see cref="IDictionary{TKey, TValue}" />.
    /// </summary>
    public partial class ReflectionDictionaryAccessorProvider : IAccessorProvider
    {
        /// <summary>
        /// Names of members that the dictionary interface itself exposes; they are left to other
        /// providers so a key with the same name cannot shadow them.
        /// </summary>
        public readonly string[] KnownProperties = new []{ "Count", "IsReadOnly", "Keys", "Values" };

        /// <summary>
        /// Cached per concrete dictionary type. It is a plain Dictionary with no locking,
        /// so concurrent first lookups on one provider can race.
        /// </summary>
        private readonly IDictionary<Type, ReflectionDictionaryInfo> dictionaryTypeInfo = new Dictionary<Type, ReflectionDictionaryInfo>();

        /// <summary>
        ///     Gets an <see cref="IElementAccessor" /> for an instance.
        /// </summary>
        /// <param name="instance">The object to provide a <see cref="IElementAccessor"/> for.</param>
        /// <returns>
        ///     Always returns <see langword="null" />. <see cref="ReflectionDictionaryAccessorProvider" /> does not provide item accessors.
        /// </returns>
        public IElementAccessor GetElementAccessor(object instance)
        {
            return null;
        }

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
            return GetPropertyAccessorByType(instance?.GetType(), propertyName, flags);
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
            // Null types yield null rather than throwing, so this provider can be asked first and
            // fall through.
            if(instanceType == null)
            {
                return null;
            }

            // Names listed in KnownProperties never reach the dictionary, so a key such as "Count"
            // cannot be read through this provider.
            if(KnownProperties.Contains(propertyName))
            {
                return null;
            }

            // Only the first IDictionary<,> interface is used; a type that implements several is
            // resolved by interface order.
            var idictionaryType = 
                instanceType
               .GetTypeInfo()
               .GetInterfaces()
               .Where(i => i.GetTypeInfo().IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
               .FirstOrDefault();

            if(idictionaryType != null)
            {
                ReflectionDictionaryInfo dictionaryInfo;

                // The cache key is the concrete type on which the stored Item and TryGetValue
                // members were looked up.
                if (dictionaryTypeInfo.TryGetValue(instanceType, out dictionaryInfo))
                {
                    return new ReflectionDictionaryPropertyAccessor(dictionaryInfo, propertyName);
                }

                // Never set to true, so every accessor built here reports the dictionary as
                // writable.
                bool isReadOnly = false;

                var genericTypeArguments = idictionaryType.GetTypeInfo().GetGenericArguments();

                // Only string-keyed dictionaries are supported, since the property name is used as
                // the key.
                if(genericTypeArguments.Length == 2 && genericTypeArguments[0] == typeof(string))
                {
                    var propertyType = genericTypeArguments[1];

                    // GetProperty and GetMethod by name alone throw AmbiguousMatchException when
                    // the concrete type has overloads with that name.
                    var itemPropertyInfo = instanceType.GetTypeInfo().GetProperty("Item");

                    var genericKeyValuePairType = typeof(KeyValuePair<,>).MakeGenericType(new []{ typeof(string), propertyType });

                    var tryGetMethodInfo = instanceType.GetTypeInfo().GetMethod("TryGetValue");

                    var keyValuePairKeyPropertyInfo = genericKeyValuePairType.GetTypeInfo().GetProperty("Key");

                    // Types without a public Item property or TryGetValue method are not cached,
                    // so they are inspected again on every call.
                    if (itemPropertyInfo != null && tryGetMethodInfo != null)
                    {
                        dictionaryInfo = new ReflectionDictionaryInfo(propertyType, itemPropertyInfo, tryGetMethodInfo, isReadOnly, keyValuePairKeyPropertyInfo);

                        dictionaryTypeInfo.Add(instanceType, dictionaryInfo);

                        return new ReflectionDictionaryPropertyAccessor(dictionaryInfo, propertyName);
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Always provides an empty list, as <see cref="ReflectionDictionaryAccessorProvider" /> does not
        ///     allow enumeration of properties.
        /// </summary>
        /// <param name="instance">The object to query for an enumeration of properties.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        ///     An empty enumeration.
        /// </returns>
        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            return Enumerable.Empty<PropertyDescription>();
        }

        /// <summary>
        ///     Always provides an empty list, as <see cref="ReflectionDictionaryAccessorProvider" /> does not
        ///     allow enumeration of properties.
        /// </summary>
        /// <param name="instanceType">The type to query for an enumeration of properties.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        ///     An empty enumeration.
        /// </returns>
        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            return Enumerable.Empty<PropertyDescription>();
        }
    }
}
