using System;
using UnityEngine;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Wraps a bundle unloader; both the synchronous and deferred paths report to the tracker.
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
		/// The synchronous unload raises the tracker event once the base unloader has run.
		/// </summary>
		void IAssetBundleUnloader.UnloadAssetBundle(IAssetBundleMetadata metadata, AssetBundle assetBundle, Boolean disposeAll)
		{
			try
			{
				BaseAssetBundleUnloader.UnloadAssetBundle(metadata, assetBundle, disposeAll);
			}
			finally
			{
				AssetLoadingTrackerInternal.RaiseAssetBundleUnloaded(metadata);
			}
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
