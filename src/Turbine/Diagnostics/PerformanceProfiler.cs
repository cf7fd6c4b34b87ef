/*
 * Keeps one PerformanceProfileRegion per id, created on the first GetRegion and cached until
 * Reset, with every dictionary access under a single lock.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Diagnostics  {

  public class PerformanceProfiler : IPerformanceProfiler {

    private object regionLock = new object();

    private IDictionary<ProfileRegionId, ProfileRegion> regions = new Dictionary<ProfileRegionId, ProfileRegion>();

    private ICollection<ProfileRegion> Regions { get { return regions.Values; } }

    /// <summary>
    /// The accessor runs under the lock, so no region can be added while it reads the collection.
    /// </summary>
    public void AccessRegions(Action<ICollection<ProfileRegion>> accessor) {
      lock (regionLock) {
        accessor(Regions);
      }
    }
    public ProfileRegion GetRegion(ProfileRegionId id) {
      lock(regionLock) {
        ProfileRegion result;

        if (!regions.TryGetValue(id, out result)) {
          result = new PerformanceProfileRegion(id);
          regions.Add(id, result);
        }

        return result;
      }
    }

    public void Reset() {
      lock (regionLock) {
        regions.Clear();
      }
    }
  }
}
