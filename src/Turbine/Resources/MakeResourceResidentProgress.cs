/*
 * Tracks how many bytes of one resource of known size have become resident. It raises
 * property-change notifications as bytes are added. Counts are added with Interlocked, so several
 * threads can report bytes into one instance.
 */
using System.Threading;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources {
	public class MakeResourceResidentProgress : NotificationObject, IMakeResourceResidentProgress {
		/// <summary>
		/// With size zero, this shared instance is complete from the start: IsCompleted compares 0
		/// with 0, and the percentage reads 1.
		/// </summary>
		public static IMakeResourceResidentProgress Complete = new MakeResourceResidentProgress(0);
		private IMakeResourceResidentProgress readOnlyView;
		private long residentBytes;

		/// <summary>
		/// Read-only view of the progress class.
		/// </summary>
		public IMakeResourceResidentProgress ReadOnlyView {
			// The read-only wrapper is built on first access and then reused. It subscribes to
			// this object's notifications.
			get { return this.readOnlyView ?? (this.readOnlyView = new ReadOnlyMakeResourceResidentProgress(this)); }
		}

		public MakeResourceResidentProgress(long resourceSize) {
			Guard.Argument.IsTrue(resourceSize >= 0, "resourceSize", "Resource size must be 0 or greater.");
			this.ResourceSize = resourceSize;
		}

		public void AddResidentBytes(long count) {
			if (count != 0) {
				Interlocked.Add(ref this.residentBytes, count);
				this.RaisePropertyChanged("ResidentBytes", "ResidentBytesPercentage", "IsCompleted");
			}
		}

		public override string ToString() {
			return string.Format("{0} of {1} byte{2}",
				this.ResidentBytes,
				this.ResourceSize,
				StringUtils.Pluralize(this.ResourceSize));
		}

		public virtual bool IsCompleted {
			// This is an exact comparison, so a byte total that overshoots the size leaves
			// IsCompleted false.
			get { return this.ResidentBytes == this.ResourceSize; }
		}

		public long ResidentBytes {
			get { return this.residentBytes; }
		}

		public float ResidentBytesPercentage {
			get {
				// For example, 256 resident bytes of 1024 gives 0.25. A zero size counts as fully
				// resident instead of dividing by zero.
				if (this.ResourceSize != 0) {
					return (float)this.ResidentBytes / this.ResourceSize;
				}
				else {
					return 1.0f;
				}
			}
		}

		public long ResourceSize {
			get;
			private set;
		}
	}
}
