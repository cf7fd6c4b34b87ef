using System;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents an exception that occurs when authenticating
    /// </summary>
    public class AccountException : MgpServiceException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountException"/> class.
        /// </summary>
        /// <param name="mgpServiceError">The service error</param>
        /// <param name="message">The message that describes the exception</param>
        /// <param name="innerException">The original exception that was wrapped by this exception.</param>
        #pragma warning disable 1591
        public AccountException(MgpServiceError mgpServiceError, string message, Exception innerException = null)
        #pragma warning restore 1591
            : base(mgpServiceError, message, innerException)
        {

        }
    }
}
