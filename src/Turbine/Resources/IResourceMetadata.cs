namespace Turbine.Resources
{
	/// <summary>
	/// Interface for resource metadata.
	/// </summary>
	public interface IResourceMetadata
	{
		/// <summary>
		/// Gets the resource ID.
		/// </summary>
		ResourceId ResourceId { get; }

		/// <summary>
		/// Gets the version.
		/// </summary>
		uint Version { get; }
	}
}
