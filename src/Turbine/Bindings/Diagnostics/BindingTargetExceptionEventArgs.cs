/*
 * Event data for a failed write to a binding target, holding the target, the value being applied
 * and whether it was a fallback value, along with the binding and the exception. The target is
 * rejected when null, but Value may be null.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class BindingTargetExceptionEventArgs : BindingExceptionEventArgs
    {
        public IBindingTarget BindingTarget { get; }
        public object Value { get; }
        public bool IsFallback { get; }

        public BindingTargetExceptionEventArgs(BindingBase binding, IBindingTarget bindingTarget, object value, bool isFallback, Exception exception) : base(binding, exception)
        {
            Guard.Argument.IsNotNull(bindingTarget, nameof(bindingTarget));

            BindingTarget = bindingTarget;
            Value = value;
            IsFallback = isFallback;
        }
    }
}
