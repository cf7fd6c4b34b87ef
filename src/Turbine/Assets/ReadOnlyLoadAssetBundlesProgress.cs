/*
 * Wraps a bundle-load progress object so observers can read its counts but not change them. Each
 * bundle property reads the owner's current value, and when the owner supports
 * INotifyPropertyChanged its events are re-raised from this wrapper until it is disposed.
 */
using System.ComponentModel;

using Turbine;
using Turbine.Resources;
using Turbine.ComponentModel;

namespace Turbine.Assets
{
	/// <summary>
	/// A read-only version of the <seealso cref="LoadAssetBundlesProgress"/> class.
	/// </summary>
	public class ReadOnlyLoadAssetBundlesProgress : ReadOnlyMakeResourcesResidentProgress, ILoadAssetBundlesProgress
	{
		private ILoadAssetBundlesProgress owner;

		public ReadOnlyLoadAssetBundlesProgress(ILoadAssetBundlesProgress owner)
			: base(owner)
		{
			Guard.Argument.IsNotNull(owner, "owner");

			this.owner = owner;

			// Owners without change notification can still be read, but listeners on this wrapper
			// then get no events from them.
			if (owner is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)owner).PropertyChanged += this.OnOwnerPropertyChanged;
			}
		}

		protected override void OnDisposed()
		{
			// Detaching removes the owner's reference to this wrapper, so a disposed view stops
			// receiving and re-raising events.
			if (owner is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)owner).PropertyChanged -= this.OnOwnerPropertyChanged;
			}

			base.OnDisposed();
		}

		private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The owner's event args are passed on unchanged, so listeners see the owner's
			// property names.
			this.RaisePropertyChanged(e);
		}

		public override string ToString()
		{
			return this.owner.ToString();
		}

		public int AssetBundlesLoaded
		{
			get { return this.owner.AssetBundlesLoaded; }
		}

		public float AssetBundlesLoadedPercentage
		{
			get { return this.owner.AssetBundlesLoadedPercentage; }
		}

		public int TotalAssetBundlesToLoad
		{
			get { return this.owner.TotalAssetBundlesToLoad; }
		}
	}
}
