using Turbine.Assets;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the methods for loading asset bundles.
	/// </summary>
	public interface IAssetBundleLoader
	{
		#region Functions

		/// <summary>
		/// Loads an asset bundle in the background and returns the result as a 
		/// <see cref="IPromise{TResult}"/>.
		/// </summary>
		/// <param name="metadata">The metadata for the asset bundle.</param>
		/// <param name="path">The path to the asset bundle.</param>
		/// <returns>A promise that has the loaded asset bundle stored in the 
		/// <see cref="IPromise{TResult}.Get"/> method.</returns>
		/// <exception cref="ArgumentException"><c>path</c> is empty, contains only whitespace, or contains one
		/// or more invalid characters as defined by 
		/// <see cref="System.IO.Path.GetInvalidPathChars()"/>.</exception>
		/// <exception cref="ArgumentNullException"><c>metadata</c> or <c>path</c> is <c>null</c>.</exception>
		IPromise<AssetBundle> LoadAssetBundleDeferred(IAssetBundleMetadata metadata, string path);

		#endregion
	}
}
