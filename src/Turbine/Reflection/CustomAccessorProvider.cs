using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Turbine.Reflection
{
    /// <summary>
    /// An <see cref="IAccessorProvider"/> implementation that allows you to register accessors to handle element and property access.
    /// </summary>
    public class CustomAccessorProvider : IAccessorProvider
    {
        /// <summary>
        /// Uses default struct equality: fields are compared with their own Equals, so Instance
        /// matches by the instance's equality, not only by reference.
        /// </summary>
        struct InstancePropertyAccessorKey
        {
            public object Instance { get; }

            public string PropertyName { get; }

            public BindingFlags Flags { get; }

            public InstancePropertyAccessorKey(object instance, string propertyName, BindingFlags flags)
            {
                Instance = instance;
                PropertyName = propertyName;
                Flags = flags;
            }
        }

        struct TypePropertyAccessorKey
        {
            public Type Type { get; }

            public string PropertyName { get; }

            public BindingFlags Flags { get; }

            public TypePropertyAccessorKey(Type type, string propertyName, BindingFlags flags)
            {
                Type = type;
                PropertyName = propertyName;
                Flags = flags;
            }
        }

        /// <summary>
        /// Three separate registries: instance element, instance property and type property.
        /// Lookups never fall back from one to another, and registered instances stay referenced
        /// until cleared.
        /// </summary>
        IDictionary<object, IElementAccessor> registeredInstanceElementAccessors = new Dictionary<object, IElementAccessor>();
        IDictionary<InstancePropertyAccessorKey, IPropertyAccessor> registeredInstacePropertyAccessors = new Dictionary<InstancePropertyAccessorKey, IPropertyAccessor>();
        IDictionary<TypePropertyAccessorKey, IPropertyAccessor> registeredTypePropertyAccessors = new Dictionary<TypePropertyAccessorKey, IPropertyAccessor>();


        /// <summary>
        /// Registers the element accessor for a specific instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="elementAccessor">The element accessor.</param>
        public void RegisterElementAccessor(object instance, IElementAccessor elementAccessor)
        {
            // Replaces any accessor already registered for the instance. A null instance throws,
            // since dictionary keys cannot be null.
            registeredInstanceElementAccessors[instance] = elementAccessor;
        }

        /// <summary>
        /// Clears the element accessor for a specific instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public void ClearElementAccessor(object instance)
        {
            // Removing an instance that was never registered does nothing.
            registeredInstanceElementAccessors.Remove(instance);
        }

        /// <summary>
        /// Registers the property accessor for a specific instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <param name="propertyAccessor">The property accessor.</param>
        public void RegisterPropertyAccessor(object instance, string propertyName,
                                             BindingFlags flags, IPropertyAccessor propertyAccessor)
        {
            // Replaces an existing registration with the same instance, name and flags; flags must
            // match exactly at lookup.
            registeredInstacePropertyAccessors[new InstancePropertyAccessorKey(instance, propertyName, flags)] = propertyAccessor;
        }

        /// <summary>
        /// Clears the property accessor for a specific instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        public void ClearPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            registeredInstacePropertyAccessors.Remove(new InstancePropertyAccessorKey(instance, propertyName, flags));
        }

        /// <summary>
        /// Registers the property accessor for all instances of a type.
        /// </summary>
        /// <param name="type">The instance type.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <param name="propertyAccessor">The property accessor.</param>
        public void RegisterPropertyAccessor(Type type, string propertyName,
                                             BindingFlags flags, IPropertyAccessor propertyAccessor)
        {
            registeredTypePropertyAccessors[new TypePropertyAccessorKey(type, propertyName, flags)] = propertyAccessor;
        }

        /// <summary>
        /// Clears the property accessor for all instances of a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        public void ClearPropertyAccessor(Type type, string propertyName, BindingFlags flags)
        {
            // Type and flags must match the registration exactly for the removal to take effect.
            registeredTypePropertyAccessors.Remove(new TypePropertyAccessorKey(type, propertyName, flags));
        }

        /// <summary>
        /// Gets the element accessor for getting and setting elements.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>
        /// An <see cref="IElementAccessor"/> for the specified instance.
        /// </returns>
        public IElementAccessor GetElementAccessor(object instance)
        {
            IElementAccessor accessor;

            // Returns null when nothing is registered, letting a provider list move on. A null
            // instance throws ArgumentNullException from the dictionary.
            this.registeredInstanceElementAccessors.TryGetValue(instance, out accessor);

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
        public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            var key = new InstancePropertyAccessorKey(instance, propertyName, flags);

            IPropertyAccessor accessor;

            // Only per-instance registrations are searched; type registrations are not consulted.
            this.registeredInstacePropertyAccessors.TryGetValue(key, out accessor);

            return accessor;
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
        public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            // Exact type match only, so registrations on a base class or interface are not found
            // for derived types.
            var key = new TypePropertyAccessorKey(instanceType, propertyName, flags);

            IPropertyAccessor accessor;

            this.registeredTypePropertyAccessors.TryGetValue(key, out accessor);

            return accessor;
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
            // Uses the runtime type, so a null instance reaches the guard below and throws.
            return this.GetPropertiesByType(instance?.GetType(), flags);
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
            Guard.Argument.IsNotNull(instanceType, nameof(instanceType));

            // Only type registrations are listed. Flags are ignored, so a name registered under
            // several flag sets appears once per set. Each accessor is queried with a null
            // instance. The result is deferred and is evaluated on enumeration, against the
            // registry as it is then.
            return this.registeredTypePropertyAccessors.Where(r => r.Key.Type == instanceType).Select(r => new PropertyDescription(r.Key.PropertyName, r.Value.GetValueType(null), r.Value.CanGetValue(null), r.Value.CanSetValue(null)));
        }
    }
}
