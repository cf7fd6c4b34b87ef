using System;
using Turbine.Assets;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the methods for unloading asset bundles.
	/// </summary>
	public interface IAssetBundleUnloader
	{
		#region Functions

		/// <summary>
		/// Unloads an asset bundle immediately.
		/// </summary>
		/// <param name="metadata">The metadata for the asset bundle.</param>
		/// <param name="assetBundle">The asset bundle to unload.</param>
		/// <param name="disposeAll">if set to <c>true</c>, the assets in the bundle are destroyed as well.</param>
		/// <exception cref="ArgumentNullException"><c>metadata</c> or <c>assetBundle</c> is <c>null</c>.</exception>
		void UnloadAssetBundle(IAssetBundleMetadata metadata, AssetBundle assetBundle, bool disposeAll);

		/// <summary>
		/// Unloads an asset bundle in the background and returns the result as an
		/// <see cref="IPromise"/>.
		/// </summary>
		/// <param name="metadata">The metadata for the asset bundle.</param>
		/// <param name="assetBundle">The asset bundle to unload.</param>
		/// <param name="disposeAll">if set to <c>true</c>, the assets in the bundle are destroyed as well.</param>
		/// <returns>A promise that is fulfilled when the asset bundle is unloaded.</returns>
		/// <exception cref="ArgumentNullException"><c>metadata</c> or <c>assetBundle</c> is <c>null</c>.</exception>
		IPromise UnloadAssetBundleDeferred(IAssetBundleMetadata metadata, AssetBundle assetBundle, bool disposeAll);

		#endregion
	}
}
