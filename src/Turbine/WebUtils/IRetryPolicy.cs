using System;

namespace Turbine.WebUtils
{
    /// <summary>
    /// Determines the delay between retried attempts.
    /// </summary>
    /// <remarks>
    /// Allows an idempotent request to be retried if the server reports a temporarily considerationm such as
    /// you are using the service too frequently, or something else that might eventually succeed.  Actions that
    /// are not idempotent should not use this policy -- i.e. POST and PUT with side effects.
    /// </remarks>
    public interface IRetryPolicy
    {
        /// <summary>
        /// Upper bound on retries after the first attempt; zero means the request is never retried.
        /// </summary>
        int MaxRetries { get; }
        /// <summary>
        /// attemptNum counts retries, and initialRequestTime lets a policy bound the total elapsed
        /// time rather than just the per-attempt delay.
        /// </summary>
        TimeSpan GetDelay(DateTime initialRequestTime, int attemptNum);
    }
}
