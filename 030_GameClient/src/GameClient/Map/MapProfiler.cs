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
        /// <summary>
        /// Tracks the region IDs created through this profiler, so map regions can be told apart
        /// from others.
        /// </summary>
        private HashSet<ProfileRegionId> profileIDs = new HashSet<ProfileRegionId>();

        /// <summary>
        /// Counts down from 10 seconds between performance log writes.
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
        /// Every ID created here is recorded. IsMapPerfRegion only recognises these IDs.
        /// </summary>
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
