using System;
using System.Linq;

namespace Turbine.Diagnostics
{
	public static class ProfilerListExtensions
	{
		/// <summary>
		/// The profiler itself if it is a T, else the first T among the profilers a ProfilerList
		/// holds (searched in order, nested lists included); null when there is none.
		/// </summary>
		public static T FindProfilerOfType<T>(this IProfiler profiler) where T : class
		{
			T found = profiler as T;
			if (found != null)
			{
				return found;
			}

			ProfilerList profilerList = profiler as ProfilerList;
			if (profilerList == null)
			{
				return null;
			}

			foreach (IProfiler child in profilerList.Profilers)
			{
				found = child.FindProfilerOfType<T>();
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Writes the timed profile regions as a table, one line each (type and name, samples, total,
		/// average and maximum time in ms), sorted by type and name.
		/// </summary>
		public static void WriteProfilerTableTo(this IProfiler profiler, Action<string> writeLine)
		{
			profiler.AccessRegions(regions =>
			{
				writeLine(string.Format("{0,-80} {1,10} {2,12} {3,12} {4,12}", "Region", "Samples", "Total ms", "Average ms", "Max ms"));
				foreach (IPerformanceProfileRegion region in regions.OfType<IPerformanceProfileRegion>()
					.OrderBy(r => r.Id.Type.FullName).ThenBy(r => r.Id.Name))
				{
					writeLine(string.Format("{0,-80} {1,10} {2,12:0.###} {3,12:0.###} {4,12:0.###}", region.Id.Type.FullName + "." + region.Id.Name,
						region.Samples, region.TotalTime.TotalMilliseconds, region.AverageTime.TotalMilliseconds, region.MaxTime.TotalMilliseconds));
				}
			});
		}
	}
}
