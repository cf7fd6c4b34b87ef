/*
 * Profile region contracts: a base region with an id, a sample count and Capture, extended by
 * memory variants that report total, maximum and average byte deltas and by performance variants
 * that report times.
 */
using System;

namespace Turbine.Diagnostics
{
	public interface IMemoryProfileRegion : IProfileRegion
	{
		int TotalResidentBytesDelta { get; }
		int MaxResidentBytesDelta { get; }
		int AverageResidentBytesDelta { get; }

		int TotalVirtualBytesDelta { get; }
		int MaxVirtualBytesDelta { get; }
		int AverageVirtualBytesDelta { get; }
	}

	public interface IPerformanceProfileRegion : IProfileRegion
	{
		TimeSpan TotalTime { get; }
		TimeSpan MaxTime { get; }
		TimeSpan AverageTime { get; }
	}

	public interface IProfileRegion
	{
		ProfileRegionId Id { get; }

		int Samples { get; }

		IDisposable Capture();
	}
}
