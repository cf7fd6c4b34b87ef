namespace Turbine.Threading
{
	using System;
	using System.Diagnostics;

	public class TimeConstraint : ITimeConstraint
	{
		private Stopwatch stopwatch;

		/// <summary>
		/// Zero TimeSpan enforces only one single action per processing.
		/// </summary>
		public TimeSpan TimeLimit { get; set; }

		public TimeSpan Ellapsed
			=> stopwatch.Elapsed;

		public static readonly ITimeConstraint Unlimited = new UnlimitedTimeConstraint();

		/// <summary>
		/// With a zero limit, HasExpired is true immediately. Process then runs no action unless
		/// Reset is given a positive limit.
		/// </summary>
		public TimeConstraint()
		{
			stopwatch = new Stopwatch();
			stopwatch.Start();

			TimeLimit = TimeSpan.Zero;
		}

		public TimeConstraint(TimeSpan timeLimit)
		{
			// Not started: Elapsed stays zero and HasExpired stays false for any positive limit
			// until Reset is called.
			stopwatch = new Stopwatch();
			// Stopwatch gets started on reset.

			TimeLimit = timeLimit;
		}

		/// <summary>
		/// Returns whether this object has expired in TimeLimit.
		/// Limit cannot be negative, default is TimeSpan.Zero.
		/// </summary>
		public bool HasExpired
			=> stopwatch.Elapsed >= TimeLimit;

		public void Reset()
		{
			stopwatch.Reset();
			stopwatch.Start();
		}

		public void Reset(TimeSpan timeLimit)
		{
			TimeLimit = timeLimit;
			Reset();
		}

		public override string ToString()
		{
			return $"{TimeLimit}, Has Expired: {HasExpired}";
		}

		private class UnlimitedTimeConstraint : ITimeConstraint
		{
			public bool HasExpired
				=> false;
		}
	}
}
