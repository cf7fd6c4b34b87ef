using System;


namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Represents event args associated with an unhandled promise failure.
    /// </summary>
    public class UnhandledFailureEventArgs : EventArgs
    {
        /// <summary>
        /// Exception is stored as given, with no null check.
        /// </summary>
        public UnhandledFailureEventArgs(Exception exception)
        {
            Exception = exception;
        }


        /// <summary>
        /// Gets exception that caused the event.
        /// </summary>
        public Exception Exception { get; }
    }
}
