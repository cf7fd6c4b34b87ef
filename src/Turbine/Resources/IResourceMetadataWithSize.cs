namespace Turbine.Resources
{
	/// <summary>
	/// Interface for resource metadata that has a size property.
	/// </summary>
	public interface IResourceMetadataWithSize : IResourceMetadata
	{
		/// <summary>
		/// Gets the size of the uncompressed resource.
		/// </summary>
		long Size { get; }
	}
}
