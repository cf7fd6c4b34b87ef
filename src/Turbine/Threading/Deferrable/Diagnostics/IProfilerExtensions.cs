using System;

using Turbine.Diagnostics;


namespace Turbine.Threading.Deferrable.Diagnostics
{
    /// <summary>
    /// Extensions for <see cref="IProfiler"/> that provides profiling of <see cref="Promise"/> by wrapping the promise in another promise.
    /// </summary>
    public static class IProfilerExtensions
    {
        #region Extensions

        /// <summary>
        /// Captures begin/end for measuring the time a given, existing <see cref="IPromise"/> takes.
        /// The returned promise has the same result as the inner promise.
        /// </summary>
        public static IPromise Capture(this IProfiler profiler, ProfileRegionId profileRegionId, IPromise promise)
        {
            // Without a profiler the promise is returned untouched, so nothing is measured and no
            // extra promise is created.
            if (profiler == null)
                return promise;

            // Measurement starts now, not when the promise began, so time spent before this call
            // is not counted.
            var capture = Turbine.Diagnostics.IProfilerExtensions.Capture(profiler, profileRegionId);
            // The capture ends on either success or failure.
            return promise.Always(exc => capture?.Dispose());
        }


        /// <summary>
        /// Captures begin/end for measuring the time a given, existing <see cref="IPromise{T}"/> takes.
        /// The returned promise has the same result as the inner promise.
        /// </summary>
        public static IPromise<T> Capture<T>(this IProfiler profiler, ProfileRegionId profileRegionId, IPromise<T> promise)
        {
            if (profiler == null)
                return promise;

            var capture = Turbine.Diagnostics.IProfilerExtensions.Capture(profiler, profileRegionId);
            return promise.Always((_, exc) => capture?.Dispose());
        }

        
        /// <summary>
        /// Captures begin/end for measuring the time a given <see cref="IPromise"/> takes to produce promise.
        /// The returned promise has the same result as the inner promise.
        /// </summary>
        /// <remarks>
        /// Calling this function before creating the promise is important so that
        /// the time of the operation is measured appropriately.
        /// </remarks>
        public static IPromise Capture(this IProfiler profiler, ProfileRegionId profileRegionId, Func<IPromise> promiseFactory)
        {
            if (profiler == null)
                return promiseFactory();

            // The capture starts before the factory runs, so synchronous work inside the factory
            // is included in the measured time.
            var capture = Turbine.Diagnostics.IProfilerExtensions.Capture(profiler, profileRegionId);
            return promiseFactory().Always(exc => capture?.Dispose());
        }

        
        /// <summary>
        /// Captures begin/end for measuring the time a given <see cref="IPromise{T}"/> takes to produce promise.
        /// The returned promise has the same result as the inner promise.
        /// </summary>
        /// <remarks>
        /// Calling this function before creating the promise is important so that
        /// the time of the operation is measured appropriately.
        /// </remarks>
        public static IPromise<T> Capture<T>(this IProfiler profiler, ProfileRegionId profileRegionId, Func<IPromise<T>> promiseFactory)
        {
            if (profiler == null)
                return promiseFactory();

            var capture = Turbine.Diagnostics.IProfilerExtensions.Capture(profiler, profileRegionId);
            return promiseFactory().Always((_, exc) => capture?.Dispose());
        }

        #endregion
    }
}
