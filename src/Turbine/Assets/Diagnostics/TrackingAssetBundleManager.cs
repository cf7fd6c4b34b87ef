/*
 * Wraps an IAssetBundleManager so the loading tracker hears about each bundle load, asset load and
 * bundle unload request before the call is passed on. Every other member forwards to the wrapped
 * manager. It reports requests, not completions, and does nothing when the returned promises
 * settle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets.Diagnostics
{
	public class TrackingAssetBundleManager : IAssetBundleManager
	{
		/// <summary>
		/// Read from the wrapped manager once in the constructor, not on each access.
		/// </summary>
		public ILogger Logger { get; }
		protected IAssetBundleManager BaseAssetBundleManager { get; }
		protected IAssetLoadingTrackerInternal AssetLoadingTrackerInternal { get; }

		public TrackingAssetBundleManager(IAssetBundleManager baseAssetBundleManager, IAssetLoadingTrackerInternal assetLoadingTracker)
		{
			Guard.Argument.IsNotNull(baseAssetBundleManager, nameof(baseAssetBundleManager));
			Guard.Argument.IsNotNull(assetLoadingTracker, nameof(assetLoadingTracker));

			BaseAssetBundleManager = baseAssetBundleManager;
			AssetLoadingTrackerInternal = assetLoadingTracker;
			Logger = BaseAssetBundleManager.Logger;
		}

		/// <summary>
		/// Explicit implementations: these members can be reached only through an
		/// IAssetBundleManager reference. Logger is the one public member.
		/// </summary>
		IResourceDatabase IAssetBundleManager.ResourceDatabase
		{
			get { return BaseAssetBundleManager.ResourceDatabase; }
		}
		IResourceManager IAssetBundleManager.ResourceManager
		{
			get { return BaseAssetBundleManager.ResourceManager; }
		}
		IResourceResidencyManager IAssetBundleManager.ResourceResidencyManager
		{
			get { return BaseAssetBundleManager.ResourceResidencyManager; }
		}

		IDictionary<ResourceId, AssetBundle> IAssetBundleManager.LoadedAssetBundles
		{
			get { return BaseAssetBundleManager.LoadedAssetBundles; }
		}
		event EventHandler<AssetBundleLoadedEventArgs> IAssetBundleManager.AssetBundleLoaded
		{
			add { BaseAssetBundleManager.AssetBundleLoaded += value; }
			remove { BaseAssetBundleManager.AssetBundleLoaded -= value; }
		}
		event EventHandler<AssetBundleEventArgs> IAssetBundleManager.AssetBundleUnloaded
		{
			add { BaseAssetBundleManager.AssetBundleUnloaded += value; }
			remove { BaseAssetBundleManager.AssetBundleUnloaded -= value; }
		}

		IPromise<IEnumerable<AssetBundle>> IAssetBundleManager.LoadAssetBundlesDeferred(IEnumerable<ResourceId> requests, Int32 priority, CancellationToken? cancellationToken)
		{
			// The event is raised before delegating, so the tracker sees the request even if the
			// wrapped call then throws. The same sequence goes to both, so a lazy sequence can be
			// enumerated twice.
			AssetLoadingTrackerInternal.RaiseAssetBundleLoadsRequested(requests);
			return BaseAssetBundleManager.LoadAssetBundlesDeferred(requests, priority, cancellationToken);
		}

		IPromise<IEnumerable<UnityEngine.Object>> IAssetBundleManager.LoadAssetsDeferred(IEnumerable<AssetLoadRequest> requests, CancellationToken? cancellationToken)
		{
			// The tracker receives the full request objects, not just their resource ids.
			AssetLoadingTrackerInternal.RaiseAssetLoadsRequested(requests);
			return BaseAssetBundleManager.LoadAssetsDeferred(requests, cancellationToken);
		}

		IPromise IAssetBundleManager.UnloadAssetBundlesDeferred(IEnumerable<ResourceId> requests, Boolean disposeAll, CancellationToken? cancellationToken)
		{
			// Reported before delegating, whatever disposeAll is set to.
			AssetLoadingTrackerInternal.RaiseAssetBundleUnloadsRequested(requests);
			return BaseAssetBundleManager.UnloadAssetBundlesDeferred(requests, disposeAll, cancellationToken);
		}
	}
}
