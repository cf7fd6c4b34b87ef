using System;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents the account error event arguments
    /// </summary>
    public class AccountErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the exception
        /// </summary>
        public AccountException Exception { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountErrorEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The account exception</param>
        /// <exception cref="ArgumentNullException"> <paramref name="exception"/> is null.</exception>
        public AccountErrorEventArgs(AccountException exception)
        {
            // Handlers can rely on the exception being present, since null is rejected here.
            Guard.Argument.IsNotNull(exception, nameof(exception));
            Exception = exception;
        }
    }
}
