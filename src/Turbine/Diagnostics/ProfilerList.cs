/*
 * Fans profiling out to several profilers. GetRegion returns one CompositeProfilerRegion per id,
 * cached under a lock. Capturing a composite captures the same id on every child profiler, and
 * disposing that capture counts one sample on the composite. Reset clears the cache, so later
 * calls create new composites.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Diagnostics
{
	public class ProfilerList : IProfiler
	{
		private IList<IProfiler> profilers;

		public IList<IProfiler> Profilers
		{
			get { return this.profilers; }
		}

		private object regionLock = new object();
		private IDictionary<ProfileRegionId, ProfileRegion> regions = new Dictionary<ProfileRegionId, ProfileRegion>();
		
		public ProfilerList(IEnumerable<IProfiler> profilers)
		{
			this.profilers = profilers.ToList();
		}

		public ProfilerList(params IProfiler[] profilers)
		{
			// Stores the params array itself, so changes to the caller's array show through. The
			// enumerable overload copies into a new list.
			this.profilers = profilers;
		}

		private ICollection<ProfileRegion> Regions
		{
			get { return this.regions.Values; }
		}

		/// <summary>
		/// The collection is a live view of the cache. The accessor should use it only during the
		/// call, because outside the lock GetRegion and Reset may change it.
		/// </summary>
		public void AccessRegions(Action<ICollection<ProfileRegion>> accessor)
		{
			lock(this.regionLock)
			{
				accessor(this.Regions);
			}
		}

		public ProfileRegion GetRegion(ProfileRegionId id)
		{
			lock(this.regionLock)
			{
				ProfileRegion profileRegion;
				// Creating and adding inside the same lock ensures each id maps to one composite
				// even with concurrent callers.
				if (!this.regions.TryGetValue(id, out profileRegion))
				{
					profileRegion = new CompositeProfilerRegion(this, id);

					this.regions.Add(id, profileRegion);
				}

				return profileRegion;
			}
		}

		public void Reset()
		{
			lock(this.regionLock)
			{
				this.regions.Clear();
			}
		}

		public class CompositeProfilerRegion : ProfileRegion
		{
			private ProfilerList Owner
			{
				get;
				set;
			}

			private IProfileRegion[] childRegions;

			public IProfileRegion[] ChildRegions
			{
				get
				{
					if (childRegions == null)
					{
						// Built from the profilers present on first read and cached after that.
						// Capture does not use it and asks the profilers directly.
						childRegions = Owner.Profilers.Select(p => p.GetRegion(Id)).ToArray();
					}

					return childRegions;
				}
			}

			public CompositeProfilerRegion(ProfilerList owner, ProfileRegionId id) : base(id)
			{
				Owner = owner;
			}

			public override IDisposable Capture()
			{
				return new CompositeProfilerRegionCapture(Owner, this);
			}

			/// <summary>
			/// Exposes the protected base AddSample so the capture class can count samples.
			/// </summary>
			public new void AddSample()
			{
				base.AddSample();
			}
		}

		private class CompositeProfilerRegionCapture : IDisposable
		{
			private IDisposable[] captures;
			private CompositeProfilerRegion region;

			public CompositeProfilerRegionCapture(ProfilerList owner, CompositeProfilerRegion region)
			{
				this.region = region;
				this.captures = new IDisposable[owner.profilers.Count];

				// Starts a capture on every child profiler, in list order, when the composite
				// capture begins.
				for (int i = 0; i < owner.profilers.Count; i++)
				{
					this.captures[i] = owner.profilers[i].Capture(region.Id);
				}
			}

			public void Dispose()
			{
				// Counts the sample on the composite first, then ends the child captures in the
				// order they were started.
				region.AddSample();

				for (int i = 0; i < this.captures.Length; i++)
				{
					this.captures[i].Dispose();
				}
			}
		}
	}
}
