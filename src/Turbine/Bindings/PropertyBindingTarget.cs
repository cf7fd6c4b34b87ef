/*
 * Describes a property of an owner type as a binding target, doing all reads, writes and change
 * tracking through one IPropertyAccessor. The Register overloads chain together: the generic one
 * uses typeof, the Type one asks BindingSystem.Current.AccessorProvider for an accessor using the
 * given flags (public instance by default), and the last one builds the target.
 */
using System;
using System.Reflection;
using Turbine.Reflection;

namespace Turbine.Bindings
{
    public class PropertyBindingTarget : IBindingTarget
    {
        public Type OwnerType { get; }
        public string PropertyName { get; }

        public IPropertyAccessor PropertyAccessor { get; }
        
        /// <summary>
        /// The guards require an owner type, a non-empty name and an accessor, so if the provider
        /// returns a null accessor, registration fails here.
        /// </summary>
        protected PropertyBindingTarget(Type ownerType, string propertyName, IPropertyAccessor propertyAccessor)
        {
            Guard.Argument.IsNotNull(ownerType, nameof(ownerType));
            Guard.Argument.IsNotNullOrEmpty(propertyName, nameof(propertyName));
            Guard.Argument.IsNotNull(propertyAccessor, nameof(propertyAccessor));
            
            OwnerType = ownerType;
            PropertyName = propertyName;
            PropertyAccessor = propertyAccessor;
        }
        
        public static PropertyBindingTarget Register<TOwnerType>(string propertyName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public)
        {
            return Register(typeof(TOwnerType), propertyName, bindingFlags);
        }
        
        public static PropertyBindingTarget Register(Type ownerType, string propertyName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public)
        {
            var propertyAccessor = BindingSystem.Current.AccessorProvider.GetPropertyAccessorByType(ownerType, propertyName, bindingFlags);
            return Register(ownerType, propertyName, propertyAccessor);
        }
        
        public static PropertyBindingTarget Register(Type ownerType, string propertyName, IPropertyAccessor propertyAccessor)
        {
            return new PropertyBindingTarget(ownerType, propertyName, propertyAccessor);
        }

        /// <summary>
        /// Formats as owner type name and property name, for example "MultiBinding.Converter".
        /// </summary>
        public override string ToString()
        {
            return $"{OwnerType.Name}.{PropertyName}";
        }

        public Type TargetType => PropertyAccessor.GetValueType(null);
        
        public virtual object GetValue(object target)
        {
            return PropertyAccessor.GetValue(target);
        }
        
        public virtual void SetValue(object target, object value)
        {
            // Undefined never reaches the accessor; before the write it is replaced by what
            // GetDefaultValue returns for TargetType.
            if (value == BindingValue.Undefined)
            {
                value = TargetType.GetDefaultValue();
            }
            PropertyAccessor.SetValue(target, value);
        }

        public virtual ComponentModel.IChangeToken CreateChangeToken(object target)
        {
            return PropertyAccessor.CreateChangeToken(target);
        }
    }
}
