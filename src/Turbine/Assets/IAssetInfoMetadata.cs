using Turbine.Resources;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the properties of an asset.
	/// </summary>
	/// <seealso cref="IResourceMetadataWithSourcePath" />
	public interface IAssetInfoMetadata : IAssetMetadata, IResourceMetadataWithSourcePath
	{
		#region Properties

		/// <summary>
		/// Gets the resource identifier of the asset bundle this asset should be loaded from.
		/// </summary>
		ResourceId AssetBundleId { get; }

		#endregion
	}
}
