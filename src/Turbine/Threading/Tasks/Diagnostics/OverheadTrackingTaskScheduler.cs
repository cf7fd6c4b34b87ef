namespace Turbine.Threading.Tasks.Diagnostics
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// A <see cref="ITaskScheduler"/> implementation that can be used for diagnostics.
	/// It is able to track how much time is spent between the scheduling ("QueueTask")
	/// and the execution of tasks.
	/// </summary>
	public class OverheadTrackingTaskScheduler : ITaskScheduler
	{
		public ITaskScheduler BaseTaskScheduler { get; }
		public TimeSpan Overhead { get; private set; }

		private object trackingLock = new object();

		public OverheadTrackingTaskScheduler(ITaskScheduler baseTaskScheduler)
		{
			Guard.Argument.IsNotNull(baseTaskScheduler, nameof(baseTaskScheduler));

			BaseTaskScheduler = baseTaskScheduler;
		}

		/// <summary>
		/// Resets the overhead tracking.
		/// </summary>
		public void Reset()
		{
			lock (trackingLock) {
				Overhead = TimeSpan.Zero;
			}
		}

		public void QueueTask(Action action)
		{
			// Measures the delay from queuing until the base scheduler starts the callback. The
			// action's own run time is not included.
			var overheadTracker = new Stopwatch();
			overheadTracker.Start();

			BaseTaskScheduler.QueueTask(() => {
				overheadTracker.Stop();
				// Callbacks may run concurrently on different threads, so the accumulation is
				// locked.
				lock (trackingLock) {
					Overhead += overheadTracker.Elapsed;
				}

				action();
			});
		}
	}
}
