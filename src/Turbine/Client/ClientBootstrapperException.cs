/*
 * Exception type for bootstrapper failures, with an optional inner exception.
 */
namespace Turbine.Client
{
    using System;

    public class ClientBootstrapperException : Exception
    {
        public ClientBootstrapperException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
