/*
 * Exception type for binding errors, carrying a message and an optional inner exception.
 */
using System;

namespace Turbine.Bindings
{
    public class BindingException : Exception
    {
        public BindingException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
