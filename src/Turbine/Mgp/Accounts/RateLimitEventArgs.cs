/*
 * Carries records of rate-limited requests. RequestDetails stamps each named request with the UTC
 * time it was created, and RateLimitEventArgs wraps a sequence of these records for an event.
 * RateLimitExceededException is an AccountException with a default message and an empty service
 * error.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// <see cref="EventArgs"/> that carry the details of rate-limited requests.
    /// </summary>
    public class RateLimitEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the details of the requests.
        /// </summary>
        public IEnumerable<RequestDetails> Requests { get; }

        public RateLimitEventArgs(IEnumerable<RequestDetails> requests)
        {
            // Stores the sequence reference as given, and a null sequence is accepted.
            Requests = requests;
        }
    }


    public class RateLimitExceededException : AccountException
    {
        public RateLimitExceededException(String message = "Rate limit exceeded", Exception innerException = null)
            : base(MgpServiceError.Empty, message, innerException)
        {

        }
    }

    public class RequestDetails
    {
        public String Name { get; }
        public DateTime Timestamp { get; }

        public RequestDetails(String name)
        {
            Name = name;
            Timestamp = DateTime.UtcNow;
        }
    }
}
