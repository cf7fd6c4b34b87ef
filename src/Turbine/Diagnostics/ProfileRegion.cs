/*
 * Base for profile regions. It holds a required id and a sample count that subclasses increase
 * atomically through AddSample, and leaves Capture to them.
 */
using System;
using System.Threading;

namespace Turbine.Diagnostics
{
	public abstract class ProfileRegion : IProfileRegion
	{
		private int samples;

		public ProfileRegion(ProfileRegionId id)
		{
			Guard.Argument.IsNotNull(id, "id");

			Id = id;
		}

		public ProfileRegionId Id
		{
			get;
			private set;
		}

		public int Samples
		{
			get { return samples; }
		}

		public abstract IDisposable Capture();

		protected void AddSample()
		{
			Interlocked.Increment(ref samples);
		}
	}
}
