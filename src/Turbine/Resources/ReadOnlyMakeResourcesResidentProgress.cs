/*
 * Read-only wrapper around batch progress. Every property and ToString are read from the owner at
 * the moment they are called. The owner's property-change events are relayed under the same names,
 * so observers can bind to this object without reaching the Add methods. The subscription is made
 * in the constructor and removed in OnDisposed.
 */
using System.ComponentModel;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources {
	public class ReadOnlyMakeResourcesResidentProgress : DisposableNotificationObject, IMakeResourcesResidentProgress {
		private IMakeResourcesResidentProgress owner;

		public ReadOnlyMakeResourcesResidentProgress(IMakeResourcesResidentProgress owner) {
			Guard.Argument.IsNotNull(owner, "owner");
			this.owner = owner;

			// An owner that does not implement INotifyPropertyChanged still works for reads, but
			// this wrapper then raises no notifications.
			var inpc = owner as INotifyPropertyChanged;
			if (inpc != null) {
				inpc.PropertyChanged += this.OnOwnerPropertyChanged;
			}
		}

		protected override void OnDisposed() {
			var inpc = this.owner as INotifyPropertyChanged;
			if (inpc != null) {
				// Removing the handler ends the owner's reference to this wrapper. Without
				// disposal, the owner's event keeps the wrapper alive as long as the owner.
				inpc.PropertyChanged -= this.OnOwnerPropertyChanged;
			}
			base.OnDisposed();
		}

		void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// The event args are forwarded as they are, so each relayed property name matches the
			// property of the same name here.
			this.RaisePropertyChanged(e);
		}

		public override string ToString() {
			return this.owner.ToString();
		}

		public bool IsCompleted {
			// Completion is decided by the owner, including any override of its virtual
			// IsCompleted.
			get { return this.owner.IsCompleted; }
		}

		public int ResidentResources {
			get { return this.owner.ResidentResources; }
		}

		public float ResidentResourcesPercentage {
			get { return this.owner.ResidentResourcesPercentage; }
		}

		public int TotalResourcesToMakeResident {
			get { return this.owner.TotalResourcesToMakeResident; }
		}

		public long ResidentBytes {
			get { return this.owner.ResidentBytes; }
		}

		public float ResidentBytesPercentage {
			get { return this.owner.ResidentBytesPercentage; }
		}

		public long TotalBytesToMakeResident {
			get { return this.owner.TotalBytesToMakeResident; }
		}

		public int ResidentResourcesWithUnknownSizes {
			get { return this.owner.ResidentResourcesWithUnknownSizes; }
		}

		public float ResidentWithUnknownSizesPercentage {
			get { return this.owner.ResidentWithUnknownSizesPercentage; }
		}

		public int TotalResourcesWithUnknownSizesToMakeResident {
			get { return this.owner.TotalResourcesWithUnknownSizesToMakeResident; }
		}
	}
}
