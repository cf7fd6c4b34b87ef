using System;

namespace Turbine.Threading.Deferrable
{
	/// <summary>
	/// Raised when a retried operation has failed more times than allowed; the last failure is
	/// the inner exception.
	/// </summary>
	public class RetryAttemptsExceededException : Exception
	{
		public int Attempts { get; }

		public RetryAttemptsExceededException(int attempts, Exception lastException)
			: base(string.Format("The operation failed after {0} attempt{1}.", attempts, attempts.Pluralize()), lastException)
		{
			Attempts = attempts;
		}
	}
}
