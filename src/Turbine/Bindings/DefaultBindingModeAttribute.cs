/*
 * Marks a field or property with the binding mode to use when a binding's Mode is Default;
 * ElementBinding reads it through its element accessor.
 */
using System;

namespace Turbine.Bindings
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DefaultBindingModeAttribute : Attribute
    {
        public BindingMode Mode { get; }

        public DefaultBindingModeAttribute(BindingMode mode)
        {
            Mode = mode;
        }
    }
}
