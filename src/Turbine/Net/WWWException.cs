using System;

namespace Turbine.Net
{
    /// <summary>
    /// Provides an exception raised by a WWW object.
    /// </summary>
    public class WWWException
        : Exception
    {
        /// <summary>
        /// The message is the engine web object's error text; the inner exception is optional.
        /// </summary>
        public WWWException(string message, Exception innerException = null)
            : base(message, innerException)
        { }
    }
}
