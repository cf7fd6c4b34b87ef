using System;
using System.Collections.Generic;
using System.Reflection;

namespace Turbine.Reflection
{
    /// <summary>
    /// Provides caching for elements and properties in an <see cref="IAccessorProvider" />.
    /// </summary>
    public class CachingAccessorProvider : AccessorProviderDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CachingAccessorProvider"/> class.
        /// </summary>
        /// <param name="baseAccessorProvider">The base accessor provider.</param>
        public CachingAccessorProvider(IAccessorProvider baseAccessorProvider)
            : base(baseAccessorProvider)
        {
        }

        private struct PropertyAccessorKey : IEquatable<PropertyAccessorKey>
        {
            /// <summary>
            /// Computed once in the constructor; all fields are read-only, so it cannot go stale. A
            /// null Type or PropertyName counts as 0.
            /// </summary>
            private int hashCode;

            public Type Type { get; }

            public string PropertyName { get; }

            public BindingFlags BindingFlags { get; }
            public PropertyAccessorKey(Type type, string propertyName, BindingFlags bindingFlags)
            {
                Type = type;
                PropertyName = propertyName;
                BindingFlags = bindingFlags;

                hashCode = (Type?.GetHashCode() ?? 0) ^ (PropertyName?.GetHashCode() ?? 0) ^ BindingFlags.GetHashCode();
            }

            public override int GetHashCode()
            {
                return hashCode;
            }

            public override bool Equals(object obj)
            {
                return obj is PropertyAccessorKey && Equals((PropertyAccessorKey)obj);
            }

            public bool Equals(PropertyAccessorKey other)
            {
                // Type is compared by reference and PropertyName by ordinal comparison, so names
                // differing only in case are separate entries.
                return Type == other.Type && PropertyName == other.PropertyName && BindingFlags == other.BindingFlags;
            }
        }

        /// <summary>
        /// Plain dictionaries without locking, so concurrent calls need outside synchronization.
        /// </summary>
        IDictionary<Type, IElementAccessor> elementAccessorCache = new Dictionary<Type, IElementAccessor>();
        IDictionary<PropertyAccessorKey, IPropertyAccessor> propertyAccessorCache = new Dictionary<PropertyAccessorKey, IPropertyAccessor>(128);

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            this.elementAccessorCache.Clear();
            this.propertyAccessorCache.Clear();
        }

        /// <summary>
        /// Gets the element accessor for getting and setting elements.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>
        /// An <see cref="IElementAccessor" /> for the specified instance.
        /// </returns>
        public override IElementAccessor GetElementAccessor(object instance)
        {
            var type = instance?.GetType();
            IElementAccessor accessor;

            // Keyed by runtime type only, so every instance of a type gets the accessor resolved
            // for the first one seen. A null instance is never cached.
            if (type != null && this.elementAccessorCache.TryGetValue(type, out accessor))
                return accessor;

            accessor = base.GetElementAccessor(instance);
            if (type != null)
            {
                // Null results are stored too, so a type with no accessor is not asked about again
                // until ClearCache.
                this.elementAccessorCache.Add(type, accessor);
            }

            return accessor;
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
        public override IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            var type = instance?.GetType();
            // Goes through the type-based lookup, so the base provider's instance-based
            // GetPropertyAccessor is never called.
            return GetPropertyAccessorByType(type, propertyName, flags);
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
        public override IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            var key = new PropertyAccessorKey(instanceType, propertyName, flags);
            IPropertyAccessor accessor;
            if (propertyAccessorCache.TryGetValue(key, out accessor))
                return accessor;

            accessor = base.GetPropertyAccessorByType(instanceType, propertyName, flags);
            // Null results are cached as well, and a null instanceType is a valid key.
            propertyAccessorCache.Add(key, accessor);

            return accessor;
        }
    }
}
