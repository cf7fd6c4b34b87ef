/*
 * Wraps an asset bundle loader so the loading tracker is told of each bundle load once the
 * deferred load settles. The result is passed through, and the loaded bundle itself is not
 * inspected.
 */
using System;
using UnityEngine;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets.Diagnostics
{
	public class TrackingAssetBundleLoader : IAssetBundleLoader
	{
		protected IAssetBundleLoader BaseAssetBundleLoader { get; }
		protected IAssetLoadingTrackerInternal AssetLoadingTrackerInternal { get; }

		public TrackingAssetBundleLoader(IAssetBundleLoader baseAssetBundleLoader, IAssetLoadingTrackerInternal assetLoadingTracker)
		{
			Guard.Argument.IsNotNull(baseAssetBundleLoader, nameof(baseAssetBundleLoader));
			Guard.Argument.IsNotNull(assetLoadingTracker, nameof(assetLoadingTracker));

			BaseAssetBundleLoader = baseAssetBundleLoader;
			AssetLoadingTrackerInternal = assetLoadingTracker;
		}

		/// <summary>
		/// Explicit implementation, so it is reachable only through an IAssetBundleLoader
		/// reference.
		/// </summary>
		IPromise<AssetBundle> IAssetBundleLoader.LoadAssetBundleDeferred(IAssetBundleMetadata metadata, String path)
		{
			return BaseAssetBundleLoader.LoadAssetBundleDeferred(metadata, path)
				.Always((assetBundle, exc) =>
				{
					// This runs after failures as well as successes, so a failed load is still
					// raised as loaded, with the requested metadata.
					AssetLoadingTrackerInternal.RaiseAssetBundleLoaded(metadata);
				});
		}
	}
}
