/*
 * Profiler that records nothing; GetRegion returns null, so callers must handle a null region.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Diagnostics  {

  public class NoopProfiler : IProfiler {

    public void AccessRegions(Action<ICollection<ProfileRegion>> accessor) {}

    public ProfileRegion GetRegion(ProfileRegionId id) {
      return null;
    }

    public void Reset() {}
  }
}
