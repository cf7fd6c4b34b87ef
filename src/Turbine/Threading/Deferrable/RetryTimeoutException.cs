using System;

namespace Turbine.Threading.Deferrable
{
	/// <summary>
	/// Raised when a retried operation is still failing once its time limit has passed; the last
	/// failure is the inner exception.
	/// </summary>
	public class RetryTimeoutException : TimeoutException
	{
		public DateTime FirstAttemptTime { get; }

		public DateTime LastFailTime { get; }

		public TimeSpan Timeout { get; }

		public RetryTimeoutException(DateTime firstAttemptTime, DateTime lastFailTime, TimeSpan timeout, Exception lastException)
			: base(string.Format("The operation kept failing from {0:O} to {1:O}, past its time limit of {2}.", firstAttemptTime, lastFailTime, timeout), lastException)
		{
			FirstAttemptTime = firstAttemptTime;
			LastFailTime = lastFailTime;
			Timeout = timeout;
		}
	}
}
