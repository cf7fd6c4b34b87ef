namespace Turbine.Resources
{
	/// <summary>
	/// Interface for a class that retrieves resources from persistent storage
	/// (usually disk-cache or ISO data).
	/// </summary>
	public interface IResourceProvider
	{
		/// <summary>
		/// Gets whether the specified resource is available offline without having to be retrieved.
		/// </summary>
		/// <param name="resourceMetadata">The resource metadata of the resource to check.</param>
		/// <returns><c>true</c> if the resource is resident, <c>false</c> otherwise.</returns>
		bool IsResident(IResourceMetadata resourceMetadata);

		/// <summary>
		/// Gets a resource by resource metadata, potentially waiting to download it if not resident.
		/// </summary>
		/// <param name="resourceMetadata">The resource metadata of the resource to get.</param>
		/// <returns>The resource file info of the resource, or <c>null</c> if the resource was not found.</returns>
		IResourceInfo GetResource(IResourceMetadata resourceMetadata);
	}
}
