using System;
using Turbine.Diagnostics;

namespace GameShared.Map
{
	/// <summary>
	/// Extension methods for the IMapProfiler interface.
	/// </summary>
	public static class IMapProfilerExtensions
	{
		/// <summary>
		/// Invokes the <see cref="IMapProfiler.Capture(ProfileRegionId)"/> function of
        /// <paramref name="profiler"/> with the given ID if the profiler is not null.
		/// </summary>
		/// <param name="profiler"></param>
		/// <param name="id"></param>
		/// <returns>A disposable that stops the profiler capture.</returns>
		public static IDisposable CaptureIfProfiling(this IMapProfiler profiler, ProfileRegionId id)
		{
			// Extension methods can be called on a null receiver, which is what makes this check
			// reachable.
			if(profiler == null)
			{
				// Callers can always wrap the capture in a using block, whether or not a profiler
				// is present.
				return Turbine.Disposable.Default;
			}
			else
			{
				return profiler.Capture(id);
			}
		}

        /// <summary>
        /// Creates a profile ID using <paramref name="profiler"/> if it isn't null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="profiler"></param>
        /// <param name="name"></param>
        /// <returns></returns>
		public static ProfileRegionId CreateIDIfProfiling<T>(this IMapProfiler profiler, string name)
		{
			if(profiler == null)
			{
				// With no profiler the ID is null. CaptureIfProfiling with a null profiler never
				// looks at the ID.
				return null;
			}
			else
			{
				return profiler.CreateMapProfilerID<T>(name);
			}
		}

        /// <summary>
        /// Creates a profile ID using <paramref name="profiler"/> if it isn't null.
        /// </summary>
        /// <param name="profiler"></param>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ProfileRegionId CreateIDIfProfiling(this IMapProfiler profiler, Type type, string name)
		{
			if(profiler == null)
			{
				return null;
			}
			else
			{
				return profiler.CreateMapProfilerID(type, name);
			}
		}
	}
}
