/*
 * Adds to the base event data the exception a binding ran into; the guards reject both a null
 * binding and a null exception.
 */
using System;

namespace Turbine.Bindings.Diagnostics
{
    public class BindingExceptionEventArgs : BindingEventArgs
    {
        public Exception Exception { get; }

        public BindingExceptionEventArgs(BindingBase binding, Exception exception) : base(binding)
        {
            Guard.Argument.IsNotNull(exception, nameof(exception));
            
            Exception = exception;
        }
    }
}
