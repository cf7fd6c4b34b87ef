/*
 * Event data for a failed write through a binding, holding the value being set (null allowed)
 * along with the binding and the exception.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class BindingSetValueExceptionEventArgs : BindingExceptionEventArgs
    {
        public object Value { get; }

        public BindingSetValueExceptionEventArgs(BindingBase binding, object value, Exception exception) : base(binding, exception)
        {
            Value = value;
        }
    }
}
