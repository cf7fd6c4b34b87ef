/*
 * Tracks progress for a batch of resources with three counters: resources made resident, bytes
 * made resident, and resources whose size was unknown. Each counter changes only through its Add
 * method, which adds atomically and raises notifications for the counter and its dependent
 * properties. Each counter has a matching total that is fixed at construction, and a percentage
 * that reads 1 when that total is zero. Completion depends only on the resource count.
 */
using System.Threading;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources {
	public class MakeResourcesResidentProgress : NotificationObject, IMakeResourcesResidentProgress {
		/// <summary>
		/// All totals are zero, so this shared instance reports itself complete from the start.
		/// </summary>
		public static IMakeResourcesResidentProgress Complete = new MakeResourcesResidentProgress(0, 0, 0);
		private ReadOnlyMakeResourcesResidentProgress readOnlyView;
		private int residentResources;
		private long residentBytes;
		private int residentResourcesWithUnknownSizes;

		/// <summary>
		/// Read-only view of the progress class.
		/// </summary>
		public ReadOnlyMakeResourcesResidentProgress ReadOnlyView {
			get {
				// The wrapper is created on the first read and reused afterwards. It relays this
				// object's change notifications.
				return this.readOnlyView ?? (this.readOnlyView = new ReadOnlyMakeResourcesResidentProgress(this));
			}
		}

		public MakeResourcesResidentProgress(int totalResourcesToMakeResident, long totalBytesToMakeResident, int totalResourcesWithUnknownSizesToMakeResident = 0) {
			// Only the totals are checked for being non-negative. Counts passed to the Add methods
			// are not checked, and a zero count is ignored there.
			Guard.Argument.IsTrue(totalResourcesToMakeResident >= 0, "totalResourcesToMakeResident", "Resources to make resident count must be 0 or greater.");
			Guard.Argument.IsTrue(totalBytesToMakeResident >= 0, "totalBytesToMakeResident", "Total bytes must be 0 or greater.");
			Guard.Argument.IsTrue(totalResourcesWithUnknownSizesToMakeResident >= 0, "totalResourcesWithUnknownSizesToMakeResident", "Resources with unknown sizes count must be 0 or greater.");

			this.TotalResourcesToMakeResident = totalResourcesToMakeResident;
			this.TotalBytesToMakeResident = totalBytesToMakeResident;
			this.TotalResourcesWithUnknownSizesToMakeResident = totalResourcesWithUnknownSizesToMakeResident;
		}

		public void AddResidentResource() {
			this.AddResidentResources(1);
		}

		public void AddResidentResources(int count) {
			if (count != 0) {
				Interlocked.Add(ref this.residentResources, count);
				// IsCompleted is raised only here, because the resource count is the only value it
				// depends on.
				this.RaisePropertyChanged("ResidentResources", "ResidentResourcesPercentage", "IsCompleted");
			}
		}

		public void AddResidentBytes(long count) {
			if (count != 0) {
				Interlocked.Add(ref this.residentBytes, count);
				// Byte updates do not raise IsCompleted, since bytes play no part in completion.
				this.RaisePropertyChanged("ResidentBytes", "ResidentBytesPercentage");
			}
		}

		public void AddResidentResourceWithUnknownSizes() {
			this.AddResidentResourcesWithUnknownSizes(1);
		}

		public void AddResidentResourcesWithUnknownSizes(int count) {
			if (count != 0) {
				Interlocked.Add(ref this.residentResourcesWithUnknownSizes, count);
				// The percentage is raised under the name ResidentWithUnknownSizesPercentage,
				// which matches its declaration below.
				this.RaisePropertyChanged("ResidentResourcesWithUnknownSizes", "ResidentWithUnknownSizesPercentage");
			}
		}

		public override string ToString() {
			// The text shows resources and bytes as done-of-total pairs. Unknown-size counts are
			// left out.
			return string.Format("{0} of {1} resource{2}, {3} of {4} byte{5}",
				this.ResidentResources,
				this.TotalResourcesToMakeResident,
				StringUtils.Pluralize(this.TotalResourcesToMakeResident),
				this.ResidentBytes,
				this.TotalBytesToMakeResident,
				StringUtils.Pluralize(this.TotalBytesToMakeResident));
		}

		public virtual bool IsCompleted {
			// Completion needs exact equality on the resource count. The byte and unknown-size
			// counters do not affect it.
			get { return this.ResidentResources == this.TotalResourcesToMakeResident; }
		}

		public int ResidentResources {
			get { return this.residentResources; }
		}

		public float ResidentResourcesPercentage {
			get {
				if (this.TotalResourcesToMakeResident != 0) {
					// For example, 3 of 4 resources gives 0.75. An empty batch reads 1 instead of
					// dividing by zero.
					return (float)this.ResidentResources / this.TotalResourcesToMakeResident;
				}
				else {
					return 1.0f;
				}
			}
		}

		public int TotalResourcesToMakeResident {
			get;
			private set;
		}

		public long ResidentBytes {
			get { return this.residentBytes; }
		}

		public float ResidentBytesPercentage {
			get {
				// Byte progress covers only resources of known size. With the default factory,
				// this total is the sum of the sizes those resources report.
				if (this.TotalBytesToMakeResident != 0) {
					return (float)this.ResidentBytes / this.TotalBytesToMakeResident;
				}
				else {
					return 1.0f;
				}
			}
		}

		public long TotalBytesToMakeResident {
			get;
			private set;
		}

		public int ResidentResourcesWithUnknownSizes {
			get { return this.residentResourcesWithUnknownSizes; }
		}

		public float ResidentWithUnknownSizesPercentage {
			get {
				if (this.TotalResourcesWithUnknownSizesToMakeResident != 0) {
					// With the default factory, this total counts resources without a size. For
					// example, 1 of 2 such resources gives 0.5.
					return (float)this.ResidentResourcesWithUnknownSizes / this.TotalResourcesWithUnknownSizesToMakeResident;
				}
				else {
					return 1.0f;
				}
			}
		}

		public int TotalResourcesWithUnknownSizesToMakeResident {
			get;
			private set;
		}
	}
}
