using System;

namespace Turbine.Resources
{
	/// <summary>
	/// Interface for a class that provides access to resources from a <see cref="IResourceDatabase"/>
	/// through an implementation of <see cref="IResourceProvider"/>.
	/// </summary>
	public interface IResourceManager
	{
		/// <summary>
		/// Gets the current resource database.  May return <c>null</c> if it has not yet been loaded.
		/// </summary>
		IResourceDatabase ResourceDatabase { get; }

		/// <summary>
		/// Gets the resource provider that deals with retrieving resources from the database.
		/// </summary>
		IResourceProvider ResourceProvider { get; }

		/// <summary>
		/// Gets whether the specified resource is available offline without having to be retrieved.
		/// </summary>
		/// <param name="resourceId">The resource ID of the resource to check.</param>
		/// <returns><c>true</c> if the resource is resident, <c>false</c> otherwise.</returns>
		bool IsResident(ResourceId resourceId);

		/// <summary>
		/// Gets whether the specified resource is available offline without having to be retrieved.
		/// </summary>
		/// <param name="resourceId">The resource ID of the resource to check.</param>
		/// <param name="resourceDatabaseType">The resource database type of the resource to check.</param>
		/// <returns><c>true</c> if the resource is resident, <c>false</c> otherwise.</returns>
		bool IsResident(ResourceId resourceId, Type resourceDatabaseType);

		/// <summary>
		/// Gets whether the specified resource is available offline without having to be retrieved.
		/// </summary>
		/// <param name="resourceMetadata">The resource metadata of the resource to check.</param>
		/// <returns><c>true</c> if the resource is resident, <c>false</c> otherwise.</returns>
		bool IsResident(IResourceMetadata resourceMetadata);

		/// <summary>
		/// Gets a resource by resource ID, potentially waiting to download it if not resident.
		/// </summary>
		/// <param name="resourceId">The resource ID of the resource to get.</param>
		/// <returns>The resource file info of the resource, or <c>null</c> if the resource was not found.</returns>
		IResourceInfo GetResource(ResourceId resourceId);

		/// <summary>
		/// Gets a resource by resource ID, potentially waiting to download it if not resident.
		/// </summary>
		/// <param name="resourceId">The resource ID of the resource to get.</param>
		/// <param name="resourceDatabaseType">The resource database type of the resource to get.</param>
		/// <returns>The resource file info of the resource, or <c>null</c> if the resource was not found.</returns>
		IResourceInfo GetResource(ResourceId resourceId, Type resourceDatabaseType);

		/// <summary>
		/// Gets a resource by resource metadata, potentially waiting to download it if not resident.
		/// </summary>
		/// <param name="resourceMetadata">The resource metadata of the resource to get.</param>
		/// <returns>The resource file info of the resource, or <c>null</c> if the resource was not found.</returns>
		IResourceInfo GetResource(IResourceMetadata resourceMetadata);
	}
}
