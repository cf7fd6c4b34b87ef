using System;

namespace Turbine.Diagnostics
{
	public static class IProfilerExtensions
	{
		/// <summary>
		/// Starts timing the region with the given id; disposing the result ends it. A profiler
		/// without that region (such as the no-op profiler) gives a disposable that does nothing.
		/// </summary>
		public static IDisposable Capture(this IProfiler profiler, ProfileRegionId id)
		{
			if (profiler == null)
			{
				return Disposable.Default;
			}

			return profiler.GetRegion(id).SafeCapture();
		}
	}
}
