/*
 * Event data for an initialization error, holding a fixed message and an optional exception.
 */
namespace Turbine.Client
{
    using System;

    public class InitializationErrorEventArgs : EventArgs
    {
        public string Error
        {
            get;
        }

        public Exception Exception
        {
            get;
            // Unlike Error, the exception can be replaced after construction.
            set;
        }

        public InitializationErrorEventArgs(string error, Exception exception = null)
        {
            Error = error;
            Exception = exception;
        }
    }
}
