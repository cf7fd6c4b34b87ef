using Turbine.Assets;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the properties of a progress object that provides information about the progress of the asset bundle
	/// loading process.
	/// </summary>
	/// <seealso cref="IMakeResourcesResidentProgress" />
	public interface ILoadAssetBundlesProgress : IMakeResourcesResidentProgress, IProgress
	{
		#region Properties

		/// <summary>
		/// Gets the number of asset bundles loaded.
		/// </summary>
		int AssetBundlesLoaded { get; }

		/// <summary>
		/// Gets the percentage of assets bundles that have loaded.
		/// </summary>
		float AssetBundlesLoadedPercentage { get; }

		/// <summary>
		/// Gets the total number of asset bundles to load.
		/// </summary>
		int TotalAssetBundlesToLoad { get; }

		#endregion
	}
}
