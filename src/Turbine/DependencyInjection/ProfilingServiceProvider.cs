using System;
using Turbine.Diagnostics;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// A service provider implementation that wraps another and 
    /// enables profiling of service location times.
    /// </summary>
    public class ProfilingServiceProvider : IServiceProvider
    {
        /// <summary>
        /// Construct a profiling proxy over another service provider.
        /// </summary>
        /// <param name="baseServiceProvider">The service provider to wrap.</param>
        /// <param name="profiler">
        /// The profiler to use for monitoring resolution of services
        /// via <see cref="GetService(Type)"/>.
        /// </param>
        /// <param name="profileRegionIdGenerator">Generator function for
        /// creation of profile region IDs. Default is <see cref="DefaultRegionIdGenerator"/>.</param>
        public ProfilingServiceProvider(IServiceProvider baseServiceProvider, IProfiler profiler, Func<Type, ProfileRegionId> profileRegionIdGenerator = null)
        {
            // The profiler is not checked for null, so a null profiler only fails when GetService
            // is first called.
            Guard.Argument.IsNotNull(baseServiceProvider, nameof(baseServiceProvider));

            BaseServiceProvider = baseServiceProvider;
            Profiler = profiler;
            // Falls back to the default generator, which names the region after the requested
            // type.
            ProfileRegionIdGenerator = profileRegionIdGenerator ?? DefaultRegionIdGenerator;
        }

        /// <summary>
        /// The inner service provider being wrapped.
        /// </summary>
        public IServiceProvider BaseServiceProvider { get; }

        /// <summary>
        /// The profiler.
        /// </summary>
        public IProfiler Profiler { get; }

        /// <summary>
        /// The region ID generator.
        /// </summary>
        public Func<Type, ProfileRegionId> ProfileRegionIdGenerator { get; }

        /// <summary>
        /// Default region id generator that should be suitable
        /// for most applications.
        /// </summary>
        /// <param name="serviceType">The requested service type.</param>
        /// <returns>The region ID to use for profiling this call.</returns>
        public static ProfileRegionId DefaultRegionIdGenerator(Type serviceType)
        {
            // Regions are grouped under ProfilingServiceProvider and keyed by the C# name of the
            // type, so each distinct requested type gets its own region.
            return ProfileRegionId.Create<ProfilingServiceProvider>(serviceType.GetCSharpName());
        }

        /// <summary>
        /// Calls <see cref="BaseServiceProvider"/>.<see cref="GetService(Type)"/>
        /// and profiles the invocation at the requested type.
        /// </summary>
        /// <param name="serviceType">The requested service type.</param>
        /// <returns>The requested service result.</returns>
        public object GetService(Type serviceType)
        {
            // The capture is disposed when the using block ends, so the timing covers the inner
            // lookup even when it throws.
            using (Profiler.Capture(ProfileRegionIdGenerator(serviceType)))
            {
                return this.BaseServiceProvider.GetService(serviceType);
            }
        }
    }
}
