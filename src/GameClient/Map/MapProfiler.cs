/*
 * Collects profiler region IDs made for map code and, driven by a per-frame timer, writes each
 * such region's sample count and timings to the "Performance" logger. Init must run first to
 * resolve the profiler and the logger; until both exist, Update returns at once. IDs made through
 * either CreateMapProfilerID overload are remembered in a set. Update logs only regions whose ID
 * is in that set and that expose performance data. Capture passes an ID straight to the profiler.
 */
using GameShared.Map;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Logging;

namespace GameClient.Map
{
    public class MapProfiler : IMapProfiler
    {
        private const float TIME_BETWEEN_PERF_LOG_WRITES = 10f;

        private IProfiler profiler;
        private ILogger performanceLog;
        private HashSet<ProfileRegionId> profileIDs = new HashSet<ProfileRegionId>();

        /// <summary>
        /// Counts down by each frame's deltaTime. Starting at the full interval means the first
        /// write comes after ten seconds, not on the first frame.
        /// </summary>
        private float timeTilNextPerfLogSec = TIME_BETWEEN_PERF_LOG_WRITES;

        public void Init() {
            profiler = ServiceProvider.Current.GetService<IProfiler>();
            performanceLog = LogManager.GetLogger("Performance");
        }

        private bool IsMapPerfRegion(ProfileRegionId id) {
            return profileIDs.Contains(id);
        }

        /// <summary>
        /// Every 10 seconds writes the timings of the map's profile regions to the performance log.
        /// </summary>
        public void Update(float deltaTime) {
            if (profiler == null || performanceLog == null) {
                return;
            }

            // Any overshoot is dropped when the timer resets. With 0.2 s left and a 0.5 s frame,
            // the value reaches -0.3, the write happens, and the timer restarts at exactly 10.
            timeTilNextPerfLogSec -= deltaTime;
            if (timeTilNextPerfLogSec > 0f) {
                return;
            }
            timeTilNextPerfLogSec = TIME_BETWEEN_PERF_LOG_WRITES;

            profiler.AccessRegions(regions => {
                foreach (ProfileRegion region in regions) {
                    IPerformanceProfileRegion perfRegion = region as IPerformanceProfileRegion;
                    // Regions from other code, and regions without performance data, are skipped,
                    // so the log holds only IDs registered through this class.
                    if (perfRegion == null || !IsMapPerfRegion(region.Id)) {
                        continue;
                    }
                    performanceLog.Info("{0}: samples {1}, total {2} ms, average {3} ms, max {4} ms", region.Id, perfRegion.Samples,
                        perfRegion.TotalTime.TotalMilliseconds, perfRegion.AverageTime.TotalMilliseconds, perfRegion.MaxTime.TotalMilliseconds);
                }
            });
        }

        public ProfileRegionId CreateMapProfilerID<T>(string name) {
            var id = ProfileRegionId.Create<T>(name);
            profileIDs.Add(id);
            return id;
        }
        public ProfileRegionId CreateMapProfilerID(Type type, string name) {
            var id = ProfileRegionId.Create(type, name);
            profileIDs.Add(id);
            return id;
        }

        public IDisposable Capture(ProfileRegionId id) {
            return profiler.Capture(id);
        }
    }
}
