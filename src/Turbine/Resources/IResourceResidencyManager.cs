using Turbine.Threading.Deferrable;

namespace Turbine.Resources
{
	/// <summary>
	/// A class that facilitates the making of resource to be <see cref="IResourceInfo.IsResident"/> per a <see cref="MakeResourcesResidentRequest"/>.
	/// </summary>
	public interface IResourceResidencyManager
	{
		/// <summary>
		/// Gets whether the residency manager is currently making resources resident.
		/// </summary>
		bool IsMakingResourcesResident { get; }

		/// <summary>
		/// Makes the specified request a deferred.  This doesn't ensure ordering of requests from parallel queued requests.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>The deferred progress.</returns>
		IPromise MakeResourcesResidentDeferred(MakeResourcesResidentRequestBase request);
	}
}
