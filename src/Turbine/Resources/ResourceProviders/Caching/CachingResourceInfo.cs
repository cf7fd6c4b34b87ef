/*
 * Wraps a resource info from another provider so the caching provider's directory is checked
 * first. When a valid cached copy exists, its path is returned at once. Otherwise the base info
 * fetches the file and the provider copies or moves it into the cache. Requests for the same
 * metadata go through the provider's promise cache.
 */
using System.Threading;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources.ResourceProviders.Caching
{
	public class CachingResourceInfo
		: IResourceInfo
	{
		protected ILogger Logger { get; }
		public CachingResourceProvider CachingResourceProvider { get; }
		public IResourceInfo BaseResourceInfo { get; }

		public CachingResourceInfo(CachingResourceProvider cachingResourceProvider, IResourceInfo baseResourceInfo, ILogManager logManager = null)
		{
			Guard.Argument.IsNotNull(cachingResourceProvider, nameof(cachingResourceProvider));
			Guard.Argument.IsNotNull(baseResourceInfo, nameof(baseResourceInfo));
			this.CachingResourceProvider = cachingResourceProvider;
			this.BaseResourceInfo = baseResourceInfo;
			this.Logger = (logManager ?? Turbine.Logging.LogManager.Current)?.GetLogger<CachingResourceInfo>() ?? NullLogger.Instance;
		}

		public bool IsResident
		{
			// Resident when a valid cached copy exists or when the base reports residency.
			get { return this.CachingResourceProvider.IsCached(this.Metadata) || this.BaseResourceInfo.IsResident; }
		}

		public IResourceMetadata Metadata
		{
			get { return this.BaseResourceInfo.Metadata; }
		}

		public IPromise<string> GetResidentPathDeferred(CancellationToken cancellationToken)
		{
			if (this.CachingResourceProvider.IsCached(this.Metadata))
				return Promise<string>.FromValue(this.CachingResourceProvider.GetCachedPath(this.Metadata));

			// Entries are keyed by metadata, and the factory lambda captures this caller's
			// cancellation token.
			return this.CachingResourceProvider.GetResidentPathPromiseCache.Get(
				this.Metadata,
				() => this.CreateGetResidentPathPromise(cancellationToken),
				true);
		}

		IPromise<string> CreateGetResidentPathPromise(CancellationToken cancellationToken)
		{
			this.Logger.Trace("The resource \"{0}\" version \"{1}\" is not in the cache. Fetching.", this.Metadata.ResourceId, this.Metadata.Version);
			// When the base path resolves, CacheFile moves or copies the file into the cache, and
			// the cached path it returns becomes the promise's result.
			return this.BaseResourceInfo.GetResidentPathDeferred(cancellationToken)
				.Then(path => this.CachingResourceProvider.CacheFile(this.Metadata, path));
		}
	}
}
