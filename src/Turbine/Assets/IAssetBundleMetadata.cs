using System.Collections.Generic;
using Turbine.Resources;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the properties of an asset bundle.
	/// </summary>
	/// <seealso cref="IResourceMetadataWithSourcePath" />
	public interface IAssetBundleMetadata : IAssetMetadata, IResourceMetadataWithSourcePath, IResourceMetadataWithSize
	{
		#region Properties

		/// <summary>
		/// Gets the CRC checksum hash for the asset bundle.
		/// </summary>
		uint Crc { get; }

		/// <summary>
		/// Gets the identifiers of the resources that this asset bundle depends on.
		/// </summary>
		IList<ResourceId> Dependencies { get; }

		/// <summary>
		/// Gets the identifiers of the resources that belong to this group.
		/// </summary>
		IList<ResourceId> Groups { get; }

		#endregion
	}
}
