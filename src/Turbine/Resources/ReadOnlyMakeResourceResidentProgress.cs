/*
 * Wraps single-resource progress so that consumers can read it and observe its changes but cannot
 * add bytes. Every property read and ToString goes to the owner. Owner notifications are relayed
 * as this object's own until it is disposed.
 */
using System.ComponentModel;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources {
	public class ReadOnlyMakeResourceResidentProgress : DisposableNotificationObject, IMakeResourceResidentProgress {
		private IMakeResourceResidentProgress owner;

		public ReadOnlyMakeResourceResidentProgress(IMakeResourceResidentProgress owner) {
			Guard.Argument.IsNotNull(owner, "owner");
			this.owner = owner;

			// An owner without INotifyPropertyChanged is still wrapped; reads work, but no
			// notifications are relayed.
			var inpc = owner as INotifyPropertyChanged;
			if (inpc != null) {
				inpc.PropertyChanged += this.OnOwnerPropertyChanged;
			}
		}

		protected override void OnDisposed() {
			var inpc = this.owner as INotifyPropertyChanged;
			// Unsubscribing here removes the owner's reference to this wrapper.
			if (inpc != null) {
				inpc.PropertyChanged -= this.OnOwnerPropertyChanged;
			}
			base.OnDisposed();
		}

		void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// The owner's event args are passed on unchanged, so property names match the owner's.
			this.RaisePropertyChanged(e);
		}

		public override string ToString() {
			return this.owner.ToString();
		}

		public bool IsCompleted {
			get { return this.owner.IsCompleted; }
		}

		public long ResidentBytes {
			get { return this.owner.ResidentBytes; }
		}

		public float ResidentBytesPercentage {
			get { return this.owner.ResidentBytesPercentage; }
		}

		public long ResourceSize {
			get { return this.owner.ResourceSize; }
		}
	}
}
