/*
 * Event data that names the binding a diagnostic event concerns; the constructor's guard rejects a
 * null binding.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class BindingEventArgs : EventArgs
    {
        public BindingBase Binding { get; }

        public BindingEventArgs(BindingBase binding)
        {
            Guard.Argument.IsNotNull(binding, nameof(binding));
            Binding = binding;
        }
    }
}
