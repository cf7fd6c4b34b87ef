/*
 * Adds streaming to the caching wrapper. A valid cached file is opened directly for reading;
 * otherwise the stream comes from the base info, which the constructor requires to be streamable.
 */
using System.IO;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources.ResourceProviders.Caching
{
	public class CachingStreamableResourceInfo
		: CachingResourceInfo, IStreamableResourceInfo
	{
		public CachingStreamableResourceInfo(
			CachingResourceProvider cachingResourceProvider,
			IResourceInfo baseResourceInfo,
			ILogManager logManager = null)
			: base(cachingResourceProvider, baseResourceInfo, logManager)
		{
			Guard.Argument.IsTrue(baseResourceInfo is IStreamableResourceInfo, nameof(baseResourceInfo), "Base resource info must be streamable.");
		}

		public bool CanStream
		{
			// Streamable when a valid cached copy exists or when the base can stream.
			get { return this.CachingResourceProvider.IsCached(this.Metadata) || ((IStreamableResourceInfo)this.BaseResourceInfo).CanStream; }
		}

		public IPromise<Stream> GetStreamDeferred()
		{
			// A stream taken from the base info is not written to the cache; only
			// GetResidentPathDeferred fills it.
			if (this.CachingResourceProvider.IsCached(this.Metadata))
				return Promise<Stream>.FromValue(File.OpenRead(this.CachingResourceProvider.GetCachedPath(this.Metadata)));
			return ((IStreamableResourceInfo)this.BaseResourceInfo).GetStreamDeferred();
		}
	}
}
