using System;
using System.Collections.Generic;
using Turbine.Assets;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// Defines the properties that the a(n) <see cref="IAssetBundleLoadInfo"/> object exposes.
	/// </summary>
	public interface IAssetBundleLoadInfo
	{
		#region Properties

		/// <summary>
		/// Gets the metadata for the asset bundle load information.
		/// </summary>
		IAssetBundleMetadata Metadata { get; }

		/// <summary>
		/// Gets the number of times that this asset bundle has been requested to load.
		/// </summary>
		int LoadRequestCount { get; }

		/// <summary>
		/// Gets the timestamp with a resolution of one tick (one 100-nanosecond interval) storing the time of the most
		/// recent load request or <c>null</c> if this asset bundle has not been requested to load yet.
		/// </summary>
		DateTime? LastLoadRequestTime { get; }

		/// <summary>
		/// Gets the number of times that this asset bundle has actually been loaded.
		/// </summary>
		int LoadCount { get; }

		/// <summary>
		/// Gets the timestamp with a resolution of one tick (one 100-nanosecond interval) storing the time of the most
		/// recent asset bundle load or <c>null</c> if this asset bundle has not been loaded yet.
		/// </summary>
		DateTime? LastLoadTime { get; }

		/// <summary>
		/// Gets the number of times that this asset bundle has been requested to unload.
		/// </summary>
		int UnloadRequestCount { get; }

		/// <summary>
		/// Gets the timestamp with a resolution of one tick (one 100-nanosecond interval) storing the time of the most
		/// recent unload request or <c>null</c> if this asset bundle has not been requested to unload yet.
		/// </summary>
		DateTime? LastUnloadRequestTime { get; }

		/// <summary>
		/// Gets the number of times that this asset bundle has actually been unloaded.
		/// </summary>
		int UnloadCount { get; }

		/// <summary>
		/// Gets the timestamp with a resolution of one tick (one 100-nanosecond interval) storing the time of the most
		/// recent unload or <c>null</c> if this asset bundle has not been unloaded yet.
		/// </summary>
		DateTime? LastUnloadTime { get; }

		/// <summary>
		/// Gets a list of assets loaded from this asset bundle.
		/// </summary>
		IList<IAssetLoadInfo> LoadedAssets { get; }

		/// <summary>
		/// Gets the most recently requested asset.
		/// </summary>
		IAssetLoadInfo MostRecentlyRequestedAsset { get; }

		/// <summary>
		/// Gets the most recently loaded asset.
		/// </summary>
		IAssetLoadInfo MostRecentlyLoadedAsset { get; }

		#endregion
	}
}
