using System;
using UnityEngine;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Wraps a bundle unloader; only the deferred path reports to the tracker.
	/// </summary>
	public class TrackingAssetBundleUnloader : IAssetBundleUnloader
	{
		protected IAssetBundleUnloader BaseAssetBundleUnloader { get; }
		protected IAssetLoadingTrackerInternal AssetLoadingTrackerInternal { get; }

		public TrackingAssetBundleUnloader(IAssetBundleUnloader baseAssetBundleUnloader, IAssetLoadingTrackerInternal assetLoadingTracker)
		{
			Guard.Argument.IsNotNull(baseAssetBundleUnloader, nameof(baseAssetBundleUnloader));
			Guard.Argument.IsNotNull(assetLoadingTracker, nameof(assetLoadingTracker));

			BaseAssetBundleUnloader = baseAssetBundleUnloader;
			AssetLoadingTrackerInternal = assetLoadingTracker;
		}

		/// <summary>
		/// The synchronous unload raises no tracker event, so the tracker never hears of unloads
		/// made this way.
		/// </summary>
		void IAssetBundleUnloader.UnloadAssetBundle(IAssetBundleMetadata metadata, AssetBundle assetBundle, Boolean disposeAll)
		{
			BaseAssetBundleUnloader.UnloadAssetBundle(metadata, assetBundle, disposeAll);
		}

		IPromise IAssetBundleUnloader.UnloadAssetBundleDeferred(IAssetBundleMetadata metadata, AssetBundle assetBundle, Boolean disposeAll)
		{
			return BaseAssetBundleUnloader.UnloadAssetBundleDeferred(metadata, assetBundle, disposeAll)
				.Always(exc =>
					{
						AssetLoadingTrackerInternal.RaiseAssetBundleUnloaded(metadata);
					});
		}
	}
}
