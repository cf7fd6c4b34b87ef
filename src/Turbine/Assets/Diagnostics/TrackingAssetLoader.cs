/*
 * Wraps an asset loader so the loading tracker is told of each asset load once the deferred load
 * settles. The loaded object passes through unchanged.
 */
using System;
using UnityEngine;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets.Diagnostics
{
	public class TrackingAssetLoader : IAssetLoader
	{
		protected IAssetLoader BaseAssetLoader { get; }
		protected IAssetLoadingTrackerInternal AssetLoadingTrackerInternal { get; }

		public TrackingAssetLoader(IAssetLoader baseAssetLoader, IAssetLoadingTrackerInternal assetLoadingTracker)
		{
			Guard.Argument.IsNotNull(baseAssetLoader, nameof(baseAssetLoader));
			Guard.Argument.IsNotNull(assetLoadingTracker, nameof(assetLoadingTracker));

			BaseAssetLoader = baseAssetLoader;
			AssetLoadingTrackerInternal = assetLoadingTracker;
		}

		/// <summary>
		/// Explicit implementation, reachable only through an IAssetLoader reference.
		/// </summary>
		IPromise<UnityEngine.Object> IAssetLoader.LoadAssetDeferred(IAssetBundleManager assetBundleManager, IAssetInfoMetadata assetMetadata, Type type)
		{
			return BaseAssetLoader.LoadAssetDeferred(assetBundleManager, assetMetadata, type)
				.Always((asset, exc) =>
				{
					// Raised with the requested metadata on both success and failure, so a failed
					// load is still reported.
					AssetLoadingTrackerInternal.RaiseAssetLoaded(assetMetadata);
				});
		}
	}
}
