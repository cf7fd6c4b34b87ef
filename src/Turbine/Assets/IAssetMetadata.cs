using Turbine.Resources;

namespace Turbine.Assets
{
	/// <summary>
	/// Defines the properties of an asset or asset bundle.
	/// </summary>
	/// <seealso cref="IResourceMetadataWithSourcePath" />
	public interface IAssetMetadata : IResourceMetadataWithSourcePath
	{
		#region Properties

		/// <summary>
		/// Gets the SHA-1 hash for the asset or asset bundle.
		/// </summary>
		string Sha1 { get; }

		#endregion
	}
}
