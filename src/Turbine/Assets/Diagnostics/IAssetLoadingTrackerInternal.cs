using System.Collections.Generic;
using Turbine.Resources;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Defines the internal properties that the a(n) <see cref="IAssetLoadingTracker"/> object exposes.
	/// </summary>
	public interface IAssetLoadingTrackerInternal
	{
		#region Functions

		/// <summary>
		/// Raises the <see cref="AssetBundleManager.AssetBundleLoaded"/> event.
		/// </summary>
		/// <param name="assetBundleMetadata">The asset bundle that has been loaded.</param>
		/// <exception cref="ArgumentNullException"><c>assetBundleMetadata</c> is <c>null</c>.</exception>
		void RaiseAssetBundleLoaded(IAssetBundleMetadata assetBundleMetadata);

		/// <summary>
		/// Raises the <see cref="AssetBundleManager.AssetBundleLoaded"/> event.
		/// </summary>
		/// <param name="requests">The resource identifiers denoting the asset bundles to load.</param>
		/// <exception cref="ArgumentNullException"><c>requests</c> is <c>null</c>.</exception>
		void RaiseAssetBundleLoadsRequested(IEnumerable<ResourceId> requests);

		/// <summary>
		/// Raises the <see cref="AssetBundleManager.AssetBundleUnloaded"/> event.
		/// </summary>
		/// <param name="assetBundleMetadata">The asset bundle that has been unloaded.</param>
		/// <exception cref="ArgumentNullException"><c>assetBundleMetadata</c> is <c>null</c>.</exception>
		void RaiseAssetBundleUnloaded(IAssetBundleMetadata assetBundleMetadata);

		/// <summary>
		/// Raises the <see cref="AssetBundleManager.AssetBundleUnloaded"/> event.
		/// </summary>
		/// <param name="requests">The resource identifiers denoting the asset bundles to unload.</param>
		/// <exception cref="ArgumentNullException"><c>requests</c> is <c>null</c>.</exception>
		void RaiseAssetBundleUnloadsRequested(IEnumerable<ResourceId> requests);

		/// <summary>
		/// Raises the <see cref="AssetBundleManager.AssetLoaded"/> event.
		/// </summary>
		/// <param name="assetMetadata">The asset that has been loaded.</param>
		/// <exception cref="ArgumentNullException"><c>assetMetadata</c> is <c>null</c>.</exception>
		void RaiseAssetLoaded(IAssetInfoMetadata assetMetadata);

		/// <summary>
		/// Raises the <see cref="AssetBundleManager.AssetLoadsRequested"/> event.
		/// </summary>
		/// <param name="requests">The requests for the assets to load.</param>
		/// <exception cref="ArgumentNullException"><c>requests</c> is <c>null</c>.</exception>
		void RaiseAssetLoadsRequested(IEnumerable<AssetLoadRequest> requests);

		#endregion
	}
}
