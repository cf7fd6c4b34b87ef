using Turbine.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

namespace Turbine.Reflection
{
    /// <summary>
    ///     A base implementation for <see cref="IPropertyAccessor" />.
    /// </summary>
    public abstract class PropertyAccessor : IPropertyAccessor
    {
        /// <summary>
        ///     An <see cref="IPropertyAccessor" /> that does nothing.
        /// </summary>
        public static readonly IPropertyAccessor Noop = new NoopPropertyAccessor();

        /// <summary>
        ///     An <see cref="IPropertyAccessor" /> that always throws.
        /// </summary>
        public static readonly IPropertyAccessor Invalid = new InvalidPropertyAccessor();

        /// <summary>
        ///     Initializes a new instance of <see cref="PropertyAccessor" />.
        /// </summary>
        /// <param name="propertyInfo">A <see cref="PropertyInfo" />.</param>
        public PropertyAccessor(PropertyInfo propertyInfo)
        {
            // Fails at construction time so the members below can rely on PropertyInfo being set.
            Guard.Argument.IsNotNull(propertyInfo, "propertyInfo");

            PropertyInfo = propertyInfo;
        }

        /// <summary>
        ///     The underlying <see cref="PropertyInfo" />.
        /// </summary>
        public PropertyInfo PropertyInfo
        {
            get;
            private set;
        }

        /// <summary>
        ///     Returns whether the property value can be read.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     True if the property can be read; otherwise, false.
        /// </returns>
        public bool CanGetValue(object source)
        {
            // Reflects only whether a getter exists; the source instance is not consulted, and a
            // non-public getter still counts.
            return PropertyInfo.CanRead;
        }

        /// <summary>
        ///     Returns whether the property value can be written.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     True if the property can be written; otherwise, false.
        /// </returns>
        public bool CanSetValue(object source)
        {
            // Reflects only whether a setter exists, regardless of the source instance.
            return PropertyInfo.CanWrite;
        }

        /// <summary>
        ///     Gets a property value.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     Current property value on <paramref name="source" />.
        /// </returns>
        public abstract object GetValue(object source);

        /// <summary>
        ///     Sets a property value.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <param name="value">New property value.</param>
        public abstract void SetValue(object source, object value);

        /// <summary>
        ///     Gets the attributes bound to the property.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     The attributes bound to the property, or an empty list if no attributes are found.
        /// </returns>
        public IEnumerable<Attribute> GetAttributes(object source)
        {
            // Passing true also returns attributes inherited from base declarations of the
            // property.
            return PropertyInfo.GetCustomAttributes(true).Cast<Attribute>();
        }

        /// <summary>
        ///     Gets a value that indicates the (static) type of the property.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     A <see cref="System.Type" />.
        /// </returns>
        public Type GetValueType(object source)
        {
            // The declared type of the property, not the runtime type of the current value.
            return PropertyInfo.PropertyType;
        }

        /// <summary>
        /// Plain reflection has no change source, so the base never fires; subclasses override this
        /// when the source can notify.
        /// </summary>
        public virtual IChangeToken CreateChangeToken(object source)
        {
            return ChangeToken.Never;
        }

        /// <summary>
        ///     An <see cref="IPropertyAccessor" /> that does nothing.
        /// </summary>
        private class NoopPropertyAccessor : IPropertyAccessor
        {
            /// <summary>
            ///     Returns whether the property value can be read.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always false.
            /// </returns>
            public bool CanGetValue(object source)
            {
                return false;
            }

            /// <summary>
            ///     Returns whether the property value can be written.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always false.
            /// </returns>
            public bool CanSetValue(object source)
            {
                return false;
            }

            /// <summary>
            ///     Gets the attributes bound to the property.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always an empty list.
            /// </returns>
            public IEnumerable<Attribute> GetAttributes(object source)
            {
                // Returns an empty sequence so callers can enumerate without a null check.
                return Enumerable.Empty<Attribute>();
            }

            /// <summary>
            ///     Gets a value that indicates the (static) type of the property.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Typeof System.Object.
            /// </returns>
            public Type GetValueType(object source)
            {
                // typeof(object) instead of null, so callers that check value types accept any
                // value without a null check.
                return typeof(object);
            }

            /// <summary>
            ///     Gets a property value.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always noop.
            /// </returns>
            public object GetValue(object source)
            {
                // Value.Undefined rather than null marks that no property value exists.
                return Value.Undefined;
            }

            /// <summary>
            ///     Sets a property value.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <param name="value">New property value.</param>
            /// <remarks>
            ///     Always noop.
            /// </remarks>
            public void SetValue(object source, object value)
            {
            }

            /// <summary>
            /// The Noop accessor never changes anything, so there is nothing to observe.
            /// </summary>
            public IChangeToken CreateChangeToken(object source)
            {
                return ChangeToken.Never;
            }
        }

        /// <summary>
        ///     An <see cref="IPropertyAccessor" /> that always throws when invoked.
        /// </summary>
        private class InvalidPropertyAccessor : IPropertyAccessor
        {
            /// <summary>
            ///     Returns whether the property value can be read.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always false.
            /// </returns>
            public bool CanGetValue(object source)
            {
                return false;
            }

            /// <summary>
            ///     Returns whether the property value can be written.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always false.
            /// </returns>
            public bool CanSetValue(object source)
            {
                return false;
            }

            /// <summary>
            ///     Gets the attributes bound to the property.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Always an empty list.
            /// </returns>
            public IEnumerable<Attribute> GetAttributes(object source)
            {
                return Enumerable.Empty<Attribute>();
            }

            /// <summary>
            ///     Gets a value that indicates the (static) type of the property.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <returns>
            ///     Typeof System.Object.
            /// </returns>
            public Type GetValueType(object source)
            {
                // Same as Noop: type queries succeed, and only GetValue and SetValue throw.
                return typeof(object);
            }

            /// <summary>
            ///     Gets a property value.
            /// </summary>
            /// <param name="source">A target instance.</param>
            public object GetValue(object source)
            {
                // Reaching this means the caller ignored CanGetValue, which always reports false
                // for this accessor.
                throw new NotSupportedException();
            }

            /// <summary>
            ///     Sets a property value.
            /// </summary>
            /// <param name="source">A target instance.</param>
            /// <param name="value">New property value.</param>
            public void SetValue(object source, object value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Creating a token does not throw; it simply never fires.
            /// </summary>
            public IChangeToken CreateChangeToken(object source)
            {
                return ChangeToken.Never;
            }
        }
    }
}
