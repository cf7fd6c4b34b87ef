using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Diagnostics;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Diagnostics;

namespace GameClient
{
    public partial class RoninGame
    {
        public T GetService<T>()
        {
            return this.ServiceProvider.GetService<T>();
        }

        public T GetRequiredService<T>()
        {
            return this.ServiceProvider.GetRequiredService<T>();
        }

        public IEnumerable<T> GetServices<T>()
        {
            return this.ServiceProvider.GetServices<T>();
        }

        /// <summary>
        /// What the city needs before its scene loads: the player instantiated on the server, a
        /// referral code claimed, every initialized service started, then the city bundles, while
        /// the panels' assets preload.
        /// </summary>
        private IPromise PreloadCityDeferred()
        {
            return this.Profiler.Capture(RoninGame.GameLoadCityInstantiatePlayerProfileId, () => this.AccountService.InstantiatePlayerDeferred())
                .Then(() => this.ClaimReferralFriendCode())
                .ThenWaitFor(() => this.InitializeServicesDeferred())
                .ThenWaitFor(() =>
                {
                    this.PreloadPanels();
                    return this.Profiler.Capture(RoninGame.GameLoadCityBundlesProfileId, () => this.LoadCityAssetBundleGroupDeferred());
                });
        }

        /// <summary>
        /// Runs once the game has loaded: writes the load timings (and the service dependencies,
        /// where the provider tracks them) to the performance log, and sends the timings to
        /// analytics for the share of players the environment's chance selects.
        /// </summary>
        private void RecordProfilerInformation()
        {
            this.Profiler.AccessRegions(regions =>
            {
                IEnumerable<IPerformanceProfileRegion> performanceRegions = regions.OfType<IPerformanceProfileRegion>()
                    .OrderBy(region => region.Id.Type.FullName)
                    .ThenBy(region => region.Id.Name);
                foreach (IPerformanceProfileRegion region in performanceRegions)
                {
                    this.PerformanceLog.Info("{0}.{1}: {2} samples, total {3} ms, max {4} ms", region.Id.Type.FullName, region.Id.Name, region.Samples,
                        region.TotalTime.TotalMilliseconds, region.MaxTime.TotalMilliseconds);
                }
            });

            DependencyTrackingServiceProvider dependencyTrackingServiceProvider = this.ServiceProvider as DependencyTrackingServiceProvider;
            if (dependencyTrackingServiceProvider != null)
            {
                this.PerformanceLog.Info("Service dependencies:");
                dependencyTrackingServiceProvider.Inspect(info => this.LogServiceDependencies(info, info.Keys.ToList(), 0, new HashSet<Type>()));
            }

            float probability = this.GetRecordProfileInformationChance();
            if (probability <= 0 || this.sendProfileAnalyticsDiceRoll > probability)
            {
                return;
            }

            AnalyticEventUtils.SendProfilerData("game_load", "*");
        }
    }
}
