/*
 * Times the span between construction and Dispose and passes the elapsed time to a callback.
 */
using System;
using System.Diagnostics;

namespace Turbine.Diagnostics
{
	public class TimedSection : IDisposable
	{
		private Stopwatch stopwatch;
		private Action<TimeSpan> completedAction;

		public TimedSection(Action<TimeSpan> completedAction)
		{
			Guard.Argument.IsNotNull(completedAction, "completedAction");

			this.completedAction = completedAction;

			this.stopwatch = new Stopwatch();
			this.stopwatch.Start();
		}

		/// <summary>
		/// A repeated Dispose calls the callback again with the same elapsed time, since the
		/// stopwatch is already stopped.
		/// </summary>
		public void Dispose()
		{
			this.stopwatch.Stop();
			this.completedAction(this.stopwatch.Elapsed);
		}
	}
}
