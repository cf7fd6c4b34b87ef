/*
 * Exception for advertisement errors; a null message is replaced with a fixed default text, and
 * the inner exception is optional.
 */
using System;

namespace Turbine.Advertisement
{
    public class AdvertisementException : Exception
    {
        private const string DefaultMessage = "Advertisement exception.";

        public AdvertisementException(
            string message = null,
            Exception innerException = null)
            : base(message ?? DefaultMessage, innerException)
        {
        }
    }
}
