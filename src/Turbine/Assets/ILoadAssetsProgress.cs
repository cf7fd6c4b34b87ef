using Turbine.Assets;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the properties of a progress object that provides information about the progress of the asset loading
	/// process.
	/// </summary>
	public interface ILoadAssetsProgress : IProgress
	{
		#region Properties

		/// <summary>
		/// Gets the number of assets loaded.
		/// </summary>
		int AssetsLoaded { get; }

		/// <summary>
		/// Gets the percentage of assets that have loaded.
		/// </summary>
		float AssetsLoadedPercentage { get; }

		/// <summary>
		/// Gets the total number of assets to load.
		/// </summary>
		int TotalAssetsToLoad { get; }

		#endregion
	}
}
