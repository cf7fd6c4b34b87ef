/*
 * Gives observers a view of an asset-load progress object that exposes its counts and completion
 * without the methods that change them. Every property reads straight from the owner, and the
 * owner's change events, when it raises any, are re-raised here until disposal unsubscribes the
 * handler.
 */
using System.ComponentModel;

using Turbine;
using Turbine.Resources;
using Turbine.ComponentModel;

namespace Turbine.Assets
{
	/// <summary>
	/// A read-only version of the <seealso cref="LoadAssetsProgress"/> class.
	/// </summary>
	public class ReadOnlyLoadAssetsProgress : DisposableNotificationObject, ILoadAssetsProgress
	{
		private ILoadAssetsProgress owner;

		public ReadOnlyLoadAssetsProgress(ILoadAssetsProgress owner)
		{
			Guard.Argument.IsNotNull(owner, "owner");

			this.owner = owner;

			// Subscribing only when the owner implements INotifyPropertyChanged lets any
			// ILoadAssetsProgress be wrapped.
			if (owner is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)owner).PropertyChanged += this.OnOwnerPropertyChanged;
			}
		}

		protected override void OnDisposed()
		{
			// Unhooking here is what releases the owner's hold on this view once it is disposed.
			if (owner is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)owner).PropertyChanged -= this.OnOwnerPropertyChanged;
			}

			base.OnDisposed();
		}

		private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.RaisePropertyChanged(e);
		}

		public override string ToString()
		{
			// Delegates to the owner so the text always reflects its latest counts.
			return this.owner.ToString();
		}

		public bool IsCompleted
		{
			get { return this.owner.IsCompleted; }
		}

		public int AssetsLoaded
		{
			get { return this.owner.AssetsLoaded; }
		}

		public float AssetsLoadedPercentage
		{
			get { return this.owner.AssetsLoadedPercentage; }
		}

		public int TotalAssetsToLoad
		{
			get { return this.owner.TotalAssetsToLoad; }
		}
	}
}
