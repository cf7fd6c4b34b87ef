/*
 * Describes a resource already present at a known path. It always reports resident and resolves
 * its path immediately.
 */
using System.Threading;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources.ResourceProviders.Physical
{
	public class PhysicalResourceInfo
		: IResourceInfo
	{
		public string Path { get; }

		public PhysicalResourceInfo(IResourceMetadata resourceMetadata, string path)
		{
			Guard.Argument.IsNotNull(resourceMetadata, nameof(resourceMetadata));
			Guard.Argument.IsNotNullOrEmpty(path, nameof(path));
			this.Metadata = resourceMetadata;
			this.Path = path;
		}

		public bool IsResident
		{
			get { return true; }
		}

		public IResourceMetadata Metadata { get; }

		/// <summary>
		/// Returns an already resolved promise; the cancellation token is not consulted.
		/// </summary>
		public IPromise<string> GetResidentPathDeferred(CancellationToken cancellationToken)
		{
			return Promise<string>.FromValue(this.Path);
		}
	}
}
