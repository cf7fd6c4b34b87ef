/*
 * Gets and sets a property through reflection, with one class for instance properties and one for
 * static ones. Each constructor checks whether the property is static on its getter, or on its
 * setter when there is no getter. On writes, Value.Undefined becomes the property type's default,
 * and IConvertible values are converted to the property type; other values pass through unchanged.
 * TargetInvocationException is unwrapped and its inner exception rethrown. The instance accessor
 * also offers change tokens for sources that implement INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Turbine.Reflection;
using Turbine.ComponentModel;

namespace Turbine.Reflection {
    public class ReflectionPropertyAccessor : PropertyAccessor {
        public ReflectionPropertyAccessor(PropertyInfo propertyInfo)
            : base(propertyInfo) {
            Guard.Argument.IsTrue(!(propertyInfo.GetGetMethod(true) ?? (MethodBase)propertyInfo.GetSetMethod(true)).IsStatic, nameof(propertyInfo), "PropertyInfo cannot be static.");
        }

        public override object GetValue(object source) {
            try {
                return PropertyInfo.GetValue(source);
            }
            catch(TargetInvocationException e) {
                e.RethrowInnerException();
                return null;
            }
        }

        public override void SetValue(object source, object value) {
            var realValue = value;

            // Value.Undefined is compared by reference. For example, "42" set on an int property
            // becomes 42, and an int 5 set on a double property becomes 5.0.
            if(value == Value.Undefined)
                realValue = PropertyInfo.PropertyType.GetDefaultValue();
            else if(value is IConvertible)
                realValue = System.Convert.ChangeType(value, PropertyInfo.PropertyType);
            try {
                PropertyInfo.SetValue(source, realValue);
            }
            catch(TargetInvocationException e) {
                e.RethrowInnerException();
            }
        }

        /// <summary>
        /// A source that does not raise PropertyChanged gets ChangeToken.Never; otherwise the token
        /// watches this property's name.
        /// </summary>
        public override IChangeToken CreateChangeToken(object source) {
            var npc = source as INotifyPropertyChanged;
            if(npc == null) return ChangeToken.Never;
            return new NotifyPropertyChangedToken(npc, PropertyInfo.Name);
        }
    }

    public class ReflectionStaticPropertyAccessor : PropertyAccessor {
        public ReflectionStaticPropertyAccessor(PropertyInfo propertyInfo)
            : base(propertyInfo) {
            Guard.Argument.IsTrue((propertyInfo.GetGetMethod(true) ?? (MethodBase)propertyInfo.GetSetMethod(true)).IsStatic, nameof(propertyInfo), "PropertyInfo must be static.");
        }

        /// <summary>
        /// The source argument is ignored, and null is passed as the target, as static properties
        /// require.
        /// </summary>
        public override object GetValue(object source) {
            try {
                return PropertyInfo.GetValue(null);
            }
            catch(TargetInvocationException e) {
                e.RethrowInnerException();
                return null;
            }
        }

        public override void SetValue(object source, object value) {
            var realValue = value;

            if(value == Value.Undefined)
                realValue = PropertyInfo.PropertyType.GetDefaultValue();
            else if(value is IConvertible)
                realValue = System.Convert.ChangeType(value, PropertyInfo.PropertyType);
            try {
                PropertyInfo.SetValue(null, realValue);
            }
            catch(TargetInvocationException e) {
                e.RethrowInnerException();
            }
        }
    }
}
