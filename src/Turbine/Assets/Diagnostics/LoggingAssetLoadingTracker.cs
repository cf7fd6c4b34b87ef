/*
 * Logs each asset-bundle and asset event at debug level, tagged with the active group name, and
 * then passes the same argument to the base tracker so its own handling still runs. Requests are
 * logged as a comma-separated list of resource ids.
 */
using System.Collections.Generic;
using System.Linq;
using Turbine.Logging;
using Turbine.Resources;

namespace Turbine.Assets.Diagnostics
{
	/// <summary>
	/// An <see cref="AssetLoadingTracker"/> that also writes each request, load and unload to the log.
	/// </summary>
	public class LoggingAssetLoadingTracker : AssetLoadingTracker
	{
		protected ILogger Logger { get; }

		public LoggingAssetLoadingTracker(IResourceDatabase resourceDatabase, ILogManager logManager = null)
			: base(resourceDatabase)
		{
			// Uses the given log manager's logger, and falls back to the static LogManager when no
			// manager is passed or it returns null.
			Logger = logManager?.GetLogger<LoggingAssetLoadingTracker>() ?? LogManager.GetLogger<LoggingAssetLoadingTracker>();
		}

		public override void RaiseAssetBundleLoadsRequested(IEnumerable<ResourceId> requests)
		{
			// A null request list is logged as empty only in the message; the base still receives
			// the original null.
			Logger.Debug("[{0}] Asset bundle loads requested: {1}", ActiveGroupName, string.Join(", ", requests ?? Enumerable.Empty<ResourceId>()));
			base.RaiseAssetBundleLoadsRequested(requests);
		}

		public override void RaiseAssetBundleLoaded(IAssetBundleMetadata assetBundleMetadata)
		{
			// Null metadata logs an empty id here rather than throwing before the base call.
			Logger.Debug("[{0}] Asset bundle loaded: {1}", ActiveGroupName, assetBundleMetadata?.ResourceId);
			base.RaiseAssetBundleLoaded(assetBundleMetadata);
		}

		public override void RaiseAssetBundleUnloadsRequested(IEnumerable<ResourceId> requests)
		{
			Logger.Debug("[{0}] Asset bundle unloads requested: {1}", ActiveGroupName, string.Join(", ", requests ?? Enumerable.Empty<ResourceId>()));
			base.RaiseAssetBundleUnloadsRequested(requests);
		}

		public override void RaiseAssetBundleUnloaded(IAssetBundleMetadata assetBundleMetadata)
		{
			Logger.Debug("[{0}] Asset bundle unloaded: {1}", ActiveGroupName, assetBundleMetadata?.ResourceId);
			base.RaiseAssetBundleUnloaded(assetBundleMetadata);
		}

		public override void RaiseAssetLoadsRequested(IEnumerable<AssetLoadRequest> requests)
		{
			// Only each request's ResourceId is written, not the whole request.
			Logger.Debug("[{0}] Asset loads requested: {1}", ActiveGroupName, string.Join(", ", (requests ?? Enumerable.Empty<AssetLoadRequest>()).Select(r => r.ResourceId)));
			base.RaiseAssetLoadsRequested(requests);
		}

		public override void RaiseAssetLoaded(IAssetInfoMetadata assetMetadata)
		{
			Logger.Debug("[{0}] Asset loaded: {1}", ActiveGroupName, assetMetadata?.ResourceId);
			base.RaiseAssetLoaded(assetMetadata);
		}
	}
}
