using System;


namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Represents result event args associated with an operation that (eventually) either succeeds with or fails without result.
    /// </summary>
    public class ResultEventArgs : EventArgs
    {
        /// <summary>
        /// Shared instance; calling Handle on it affects every user of Success.
        /// </summary>
        public static readonly ResultEventArgs Success = new ResultEventArgs();


        public ResultEventArgs()
        {
        }

        public ResultEventArgs(Exception exception)
        {
            Exception = exception;
        }


        /// <summary>
        /// Returns the exception if event args represent failure.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Returns true if event args represent success.
        /// </summary>
        public bool HasSucceeded => Exception == null;

        /// <summary>
        /// Returns true if event args represent failure.
        /// </summary>
        public bool HasFailed => Exception != null;

        /// <summary>
        /// Gets whether the failure has been handled (if any).
        /// </summary>
        public bool HasFailureBeenHandled { get; private set; }


        /// <summary>
        /// Flag is one-way; there is no way to mark a failure unhandled again.
        /// </summary>
        public void Handle()
        {
            HasFailureBeenHandled = true;
        }
    }


    /// <summary>
    /// Represents result event args associated with an operation that (eventually) either succeeds with or fails without result of type <typeparamref name="T"/>.
    /// </summary>
    public class ResultEventArgs<T> : ResultEventArgs
    {
        /// <summary>
        /// Exception stays null, so these args always report success even when result is
        /// default(T).
        /// </summary>
        public ResultEventArgs(T result)
        {
            Result = result;
        }

        public ResultEventArgs(Exception exception) : base(exception)
        {
        }


        /// <summary>
        /// Returns the result if event args represent success.
        /// </summary>
        public T Result { get; }
    }
}
