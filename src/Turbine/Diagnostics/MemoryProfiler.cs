/*
 * Measures how much a process's resident and virtual memory change across code regions.
 * MemoryProfiler keeps one MemoryProfileRegion per ProfileRegionId and guards the dictionary with
 * a single lock. Capture on a region snapshots both byte counts, and disposing the returned object
 * records the differences as one sample. Regions update totals and maxima with Interlocked calls,
 * not the profiler lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Turbine.Diagnostics {

  public class MemoryProfiler : IMemoryProfiler {

    public IProcessInfo ProcessInfo {
      get;
    }

    /// <summary>
    /// Every region created later shares this process info, so it must not be null.
    /// </summary>
    public MemoryProfiler(IProcessInfo processInfo) {
      Guard.Argument.IsNotNull(processInfo, "processInfo");

      ProcessInfo = processInfo;
    }

    private object regionLock = new object();

    private IDictionary<ProfileRegionId, ProfileRegion> regions = new Dictionary<ProfileRegionId, ProfileRegion>();

    private ICollection<ProfileRegion> Regions { get { return regions.Values; } }

    /// <summary>
    /// The accessor runs while the lock is held, so no region is added during it; keeping the
    /// Values view past the callback loses that protection.
    /// </summary>
    public void AccessRegions(Action<ICollection<ProfileRegion>> accessor) {
      lock (regionLock) {
        accessor(Regions);
      }
    }

    /// <summary>
    /// The same id yields the same cached instance until Reset; an unknown id creates and stores a
    /// new region.
    /// </summary>
    public ProfileRegion GetRegion(ProfileRegionId id) {
      lock (regionLock) {
        ProfileRegion result;

        if (!regions.TryGetValue(id, out result)) {
          result = new MemoryProfileRegion(id, ProcessInfo);
          regions.Add(id, result);
        }

        return result;
      }
    }

    /// <summary>
    /// Regions handed out earlier still work but are no longer listed, and a later GetRegion for
    /// their id creates a new one.
    /// </summary>
    public void Reset() {
      lock (regionLock) {
        regions.Clear();
      }
    }
  }

  public class MemoryProfileRegion : ProfileRegion, IMemoryProfileRegion {
    protected IProcessInfo ProcessInfo {
      get;
      private set;
    }

    public MemoryProfileRegion(ProfileRegionId id, IProcessInfo processInfo)
      : base(id) {
      ProcessInfo = processInfo;
    }

    public override IDisposable Capture() {
      return new MemoryProfileRegionCapture(this);
    }

    public override string ToString() {
      return string.Format(
        "{0}: {1} sample{2}, Resident(averange: {3}, total: {4}, max: {5}), Virtual(averange: {6}, total: {7}, max: {8})",
        Id,
        Samples,
        StringUtils.Pluralize(Samples),

        AverageResidentBytesDelta,
        TotalResidentBytesDelta,
        MaxResidentBytesDelta,

        AverageVirtualBytesDelta,
        TotalVirtualBytesDelta,
        MaxVirtualBytesDelta
        );
    }

    private class MemoryProfileRegionCapture : IDisposable {
      private long residentBytes, virtualBytes;
      private MemoryProfileRegion owner;

      /// <summary>
      /// The starting snapshot is taken here, so Capture belongs just before the measured code.
      /// </summary>
      public MemoryProfileRegionCapture(MemoryProfileRegion owner) {
        this.owner = owner;

        residentBytes = owner.ProcessInfo.ResidentBytes;
        virtualBytes = owner.ProcessInfo.VirtualBytes;
      }

      /// <summary>
      /// Records the change since construction, e.g. 1000 resident bytes at capture and 1500 now
      /// gives 500; each call adds a sample.
      /// </summary>
      public void Dispose() {
        owner.AddSample(
          (int)(owner.ProcessInfo.ResidentBytes - residentBytes),
          (int)(owner.ProcessInfo.VirtualBytes - virtualBytes));
      }
    }

    private int totalResidentBytesDelta, maxResidentBytesDelta;
    private int totalVirtualBytesDelta, maxVirtualBytesDelta;

    private void AddSample(int residentBytesDelta, int virtualBytesDelta) {
      AddSample();

      Interlocked.Add(ref totalResidentBytesDelta, residentBytesDelta);
      Interlocked.Add(ref totalVirtualBytesDelta, virtualBytesDelta);

      // Loops until the stored maximum is at least this delta, re-reading it if another thread
      // changes it meanwhile; maxima start at zero, so only positive deltas raise them.
      while (maxResidentBytesDelta < residentBytesDelta) {
        Interlocked.CompareExchange(
          ref maxResidentBytesDelta,
          residentBytesDelta,
          maxResidentBytesDelta);
      }

      while (maxVirtualBytesDelta < virtualBytesDelta) {
        Interlocked.CompareExchange(
          ref maxVirtualBytesDelta,
          virtualBytesDelta,
          maxVirtualBytesDelta);
      }
    }

    public int TotalResidentBytesDelta { get { return totalResidentBytesDelta; } }

    public int MaxResidentBytesDelta { get { return maxResidentBytesDelta; } }

    /// <summary>
    /// Integer division truncates, so a total of 10 over 3 samples gives 3; with no samples it
    /// returns 0.
    /// </summary>
    public int AverageResidentBytesDelta {
      get {
        if (Samples == 0) { return 0; }

        return TotalResidentBytesDelta / Samples;
      }
    }

    public int TotalVirtualBytesDelta { get { return totalVirtualBytesDelta; } }

    public int MaxVirtualBytesDelta { get { return maxVirtualBytesDelta; } }

    public int AverageVirtualBytesDelta {
      get {
        if (Samples == 0) { return 0; }

        return TotalVirtualBytesDelta / Samples;
      }
    }
  }

}
