/*
 * Lets callers ask for a resource's resident path without supplying a cancellation token, using a
 * default token that never cancels.
 */
using Turbine.Threading.Deferrable;

namespace Turbine.Resources {
	public static class IResourceInfoExtensions {
		public static IPromise<string> GetResidentPathDeferred(this IResourceInfo resourceInfo) {
			return resourceInfo.GetResidentPathDeferred(new System.Threading.CancellationToken());
		}
	}
}
