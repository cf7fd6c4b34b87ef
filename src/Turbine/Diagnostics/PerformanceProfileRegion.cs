/*
 * A profile region that times each capture. Capture starts a stopwatch. Disposing the capture adds
 * one sample and folds its elapsed time into the running total and maximum. The counters change
 * through Interlocked operations, so captures may end on different threads.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Turbine.Diagnostics
{
	public class PerformanceProfileRegion : ProfileRegion, IPerformanceProfileRegion
	{
		private long totalTimeTicks;
		private long maxTimeTicks;

		public PerformanceProfileRegion(ProfileRegionId id) : base(id)
		{
		}

		public override IDisposable Capture()
		{
			return new PerformanceProfileRegionCapture(this);
		}

		public override string ToString()
		{
			return string.Format("{0}: {1} sample{2}, averange time: {3}, total time: {4}, max time: {5}", Id, Samples, Samples.Pluralize(), AverageTime, TotalTime, MaxTime);
		}

		private void AddSample(TimeSpan duration)
		{
			AddSample();

			long ticks = duration.Ticks;
			Interlocked.Add(ref this.totalTimeTicks, duration.Ticks);

			// Repeats until maxTimeTicks is at least ticks. If another thread changes it between
			// the read and the compare-exchange, the exchange fails and the loop tries again.
			while (this.maxTimeTicks < ticks)
			{
				Interlocked.CompareExchange(ref this.maxTimeTicks, ticks, this.maxTimeTicks);
			}
		}

		public TimeSpan TotalTime
		{
			get { return new TimeSpan(totalTimeTicks); }
		}

		public TimeSpan MaxTime
		{
			get { return new TimeSpan(maxTimeTicks); }
		}

		public TimeSpan AverageTime
		{
			get	
			{
				if (Samples == 0)
				{
					return TimeSpan.Zero;
				}

				// Integer division; 10 ticks over 3 samples gives 3 ticks.
				return new TimeSpan(totalTimeTicks / Samples);
			}
		}

		private class PerformanceProfileRegionCapture : IDisposable
		{
			private PerformanceProfileRegion owner;
			private Stopwatch stopwatch = new Stopwatch();

			public PerformanceProfileRegionCapture(PerformanceProfileRegion owner)
			{
				this.owner = owner;

				this.stopwatch.Start();
			}

			public void Dispose()
			{
				// A second Dispose finds the stopwatch cleared and adds nothing, so each capture
				// counts once.
				if (this.stopwatch == null)
				{
					return;
				}

				TimeSpan elapsed = this.stopwatch.Elapsed;

				this.stopwatch = null;

				owner.AddSample(elapsed);
			}
		}
	}
}
