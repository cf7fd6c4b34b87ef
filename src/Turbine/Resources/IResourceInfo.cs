using System.Threading;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources
{
	/// <summary>
	/// Interface for resource info.
	/// </summary>
	public interface IResourceInfo
	{
		/// <summary>
		/// Gets the resource metadata associated with this resource.
		/// </summary>
		IResourceMetadata Metadata { get; }

		/// <summary>
		/// Gets whether this resource is already resident based on any queuing operations that are already made.
		/// </summary>
		bool IsResident { get; }

		/// <summary>
		/// Creates a deferred operation that is used to track the retrieval of the resource's path.
		/// </summary>
		/// <returns>A deferred operation.</returns>
		IPromise<string> GetResidentPathDeferred(CancellationToken cancellationToken);
	}
}
