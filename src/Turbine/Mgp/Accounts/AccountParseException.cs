using System;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents an exception that occurs when parsing json
    /// </summary>
    public class AccountParseException : AccountException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountParseException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the exception</param>
        /// <param name="innerException">The original exception that was wrapped by this exception.</param>
        #pragma warning disable 1591
        public AccountParseException(string message, Exception innerException = null)
        #pragma warning restore 1591
            : base(MgpServiceError.Empty, message, innerException)
        {

        }

        /// <summary>
        /// Creates a <see cref="AccountParseException"/> with a formatted message.
        /// </summary>
        /// <param name="format">A String containing zero or more format items.</param>
        /// <param name="args">An object array containing zero or more objects to format.</param>
        /// <returns>A new instance of <see cref="AccountParseException"/>.</returns>
        public static AccountParseException Create(string format, params object[] args)
        {
            // The message is built with the current culture's format rules; a format string whose
            // placeholders exceed the supplied arguments throws a FormatException here instead of
            // returning an exception.
            return new AccountParseException(string.Format(format, args));
        }

        /// <summary>
        /// Creates an <see cref="AccountParseException"/> with a formatted message.
        /// </summary>
        /// <param name="innerException">The wrapped inner exception.</param>
        /// <param name="format">A String containing zero or more format items.</param>
        /// <param name="args">An object array containing zero or more objects to format.</param>
        /// <returns>A new instance of <see cref="AccountParseException"/>.</returns>
        public static AccountParseException Create(Exception innerException, string format, params object[] args)
        {
            // Same formatting as the other overload, but keeps the original error as the inner
            // exception so its stack trace survives. For example, format "Bad field {0}" with
            // argument "id" gives the message "Bad field id".
            return new AccountParseException(string.Format(format, args), innerException);
        }
    }
}
