using System;
using Turbine.Assets;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the methods for loading an asset.
	/// </summary>
	public interface IAssetLoader
	{
		#region Functions

		/// <summary>
		/// Loads an asset in the background and returns the result as a <see cref="IPromise{TResult}"/>.
		/// </summary>
		/// <param name="assetBundleManager">The asset bundle manager that requests the asset to be loaded.</param>
		/// <param name="assetMetadata">The metadata for the asset to load.</param>
		/// <param name="type">
		/// The type of asset to load or <c>null</c> for the default representation of the specified asset.
		/// </param>
		/// <returns>A promise that has the loaded asset stored in the <see cref="IPromise{TResult}.Get"/> method.</returns>
		/// <exception cref="ArgumentNullException"><c>assetBundleManager</c> or <c>assetMetadata</c> is
		/// <c>null</c>.</exception>
		IPromise<UnityEngine.Object> LoadAssetDeferred(
			IAssetBundleManager assetBundleManager, IAssetInfoMetadata assetMetadata, Type type);

		#endregion
	}
}
