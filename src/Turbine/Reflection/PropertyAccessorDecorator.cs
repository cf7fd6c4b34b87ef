using Turbine.ComponentModel;
using System.Collections.Generic;

namespace Turbine.Reflection
{
    /// <summary>
    ///     A base implementation for <see cref="IPropertyAccessor" /> that decorates another accessor.
    /// </summary>
    public class PropertyAccessorDecorator : IPropertyAccessor
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PropertyAccessorDecorator" />.
        /// </summary>
        /// <param name="basePropertyAccessor">The base accessor.</param>
        public PropertyAccessorDecorator(IPropertyAccessor basePropertyAccessor)
        {
            // Every member forwards to the base accessor, so a null base would fail on every call.
            Guard.Argument.IsNotNull(basePropertyAccessor, "basePropertyAccessor");

            BasePropertyAccessor = basePropertyAccessor;
        }

        /// <summary>
        /// Subclasses override the virtual members and call this accessor for the behaviour they do
        /// not change.
        /// </summary>
        protected IPropertyAccessor BasePropertyAccessor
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
        public virtual bool CanGetValue(object source)
        {
            return BasePropertyAccessor.CanGetValue(source);
        }

        /// <summary>
        ///     Returns whether the property value can be written.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     True if the property can be written; otherwise, false.
        /// </returns>
        public virtual bool CanSetValue(object source)
        {
            return BasePropertyAccessor.CanSetValue(source);
        }

        /// <summary>
        ///     Gets the attributes bound to the property.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     The attributes bound to the property, or an empty list if no attributes are found.
        /// </returns>
        public virtual IEnumerable<System.Attribute> GetAttributes(object source)
        {
            return BasePropertyAccessor.GetAttributes(source);
        }

        /// <summary>
        ///     Gets a property value.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     Current property value on <paramref name="source" />.
        /// </returns>
        public virtual object GetValue(object source)
        {
            return BasePropertyAccessor.GetValue(source);
        }

        /// <summary>
        ///     Gets a value that indicates the (static) type of the property.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <returns>
        ///     A <see cref="System.Type" />.
        /// </returns>
        public virtual System.Type GetValueType(object source)
        {
            return BasePropertyAccessor.GetValueType(source);
        }

        /// <summary>
        ///     Sets a property value.
        /// </summary>
        /// <param name="source">A target instance.</param>
        /// <param name="value">New property value.</param>
        public virtual void SetValue(object source, object value)
        {
            BasePropertyAccessor.SetValue(source, value);
        }

        public virtual IChangeToken CreateChangeToken(object source)
        {
            // Forwarded unchanged, so a decorator that alters SetValue should also review whether
            // this token still reflects the values it exposes.
            return BasePropertyAccessor.CreateChangeToken(source);
        }
    }
}
