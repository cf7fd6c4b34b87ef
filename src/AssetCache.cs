/*
 * Caches Unity assets loaded from asset bundles and reference-counts the bundles, so a bundle can
 * be unloaded once none of its cached assets remain. LoadAssetDeferred returns a cached asset,
 * joins a load already in flight, or starts a new one. A new load raises the bundle count, waits
 * out any pending unload of that bundle, then fetches the asset and stores it with its bundle
 * name. UnloadAssetDeferred queues a step on the Unity scheduler that drops the asset and lowers
 * the count; after the configured delay it unloads the bundle if its count is zero. Every
 * dictionary is shared across these promise callbacks and guarded by one lock.
 */
using Turbine.Assets;
using Turbine.Diagnostics;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Turbine;
using GameClient;

public class AssetCache<T> where T : Object
{
	private readonly IUnityTaskScheduler unityScheduler;
	private readonly Turbine.Logging.ILogger log;

	/// <summary>
	/// Holds finished loads only; an asset appears here once its load promise succeeds.
	/// </summary>
	private readonly IDictionary<string, T> assetCache = new Dictionary<string, T>();
	/// <summary>
	/// In-flight loads keyed by asset name, so repeated requests during a load share one promise
	/// instead of fetching twice.
	/// </summary>
	private readonly IDictionary<string, IPromise<T>> loadPromisesByName = new Dictionary<string, IPromise<T>>();
	/// <summary>
	/// Keyed by bundle name for bundle unloads.
	/// </summary>
	private readonly IDictionary<string, IPromise> unloadPromisesByName = new Dictionary<string, IPromise>();
	/// <summary>
	/// Keyed by asset name for asset removals that have not yet run.
	/// </summary>
	private readonly IDictionary<string, IPromise> assetUnloadPromisesByName = new Dictionary<string, IPromise>();
	/// <summary>
	/// Per bundle, the loads started minus the assets removed and the loads that failed; kept only
	/// when UnloadUnusedBundles is true. Loading two assets from bundle b gives 2, and b is
	/// unloaded only after both are removed and the count reaches 0.
	/// </summary>
	private readonly IDictionary<string, int> bundleRefCounts = new Dictionary<string, int>();

	/// <summary>
	/// Records the bundle of each cached asset, so an unload needs only the asset name.
	/// </summary>
	private readonly IDictionary<string, string> prefabToBundleMap = new Dictionary<string, string>();

	/// <summary>
	/// Guards every dictionary above; a C# lock is re-entrant, so UnloadAssetFromCache can call
	/// other locking methods while holding it.
	/// </summary>
	private readonly object lockObject = new object();

	/// <summary>
	/// Passed to Delay, between removing an asset and checking whether its bundle can be unloaded.
	/// </summary>
	private float delayBeforeBundleUnloadIfUnused;

	public AssetCache(bool destroyIndividualAssets = false, bool unloadUnusedBundles = true, float delayBeforeBundleUnload = 0f)
	{
		this.DestroyIndividualAssets = destroyIndividualAssets;
		this.UnloadUnusedBundles = unloadUnusedBundles;
		this.delayBeforeBundleUnloadIfUnused = delayBeforeBundleUnload;
		this.log = LogManager.GetLogger("AssetCache");
		// Resolves the scheduler from the current service provider, so it must be registered
		// before any cache is built.
		this.unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
	}

	private bool DestroyIndividualAssets { get; set; }
	private bool UnloadUnusedBundles { get; set; }

	public bool TryGetLoadedAsset(string assetName, out T asset)
	{
		lock (this.lockObject)
		{
			return this.assetCache.TryGetValue(assetName, out asset);
		}
	}

	public IPromise<T> LoadAssetDeferred(string assetName, string bundleName)
	{
		T asset;
		// A cache hit returns an already-resolved promise, so callers take the same path either
		// way; a hit does not raise the bundle count.
		if (this.TryGetLoadedAsset(assetName, out asset))
		{
			return Promise<T>.FromValue(asset);
		}
		lock (this.lockObject)
		{
			IPromise<T> pendingLoadTask;
			if (this.loadPromisesByName.TryGetValue(assetName, out pendingLoadTask))
			{
				return pendingLoadTask;
			}
		}
		return this.LoadAndCacheAssetDeferred(assetName, bundleName);
	}

	public IPromise UnloadAssetDeferred(string assetName)
	{
		lock (this.lockObject)
		{
			string bundleName;
			// While the asset is still loading, the request is ignored and reported as success.
			if (this.loadPromisesByName.ContainsKey(assetName))
			{
				return Promise.Success;
			}
			IPromise pendingUnloadTask;
			// A removal already queued is returned as is, so repeated calls don't remove or
			// decrement twice.
			if (this.assetUnloadPromisesByName.TryGetValue(assetName, out pendingUnloadTask))
			{
				return pendingUnloadTask;
			}
			// An asset that was never cached has no bundle entry and throws here.
			if (!this.prefabToBundleMap.TryGetValue(assetName, out bundleName))
			{
				throw new KeyNotFoundException(string.Format("Error: Asset not mapped to bundle: {0}", assetName));
			}
			// The chain runs in this order: remove the asset and lower the count on the Unity
			// scheduler, wait the delay, then try the bundle unload. Any error is logged, not
			// passed to the caller.
			pendingUnloadTask =
				Deferred.Start(this.unityScheduler, delegate()
				{
					this.UnloadAssetFromCache(assetName, bundleName);
					lock (this.lockObject)
					{
						// Cleared as soon as the asset is removed, not when the bundle unload
						// finishes.
						this.assetUnloadPromisesByName.Remove(assetName);
					}
				})
				.Delay(this.delayBeforeBundleUnloadIfUnused)
				.ThenWaitFor(() => UnloadAssetBundleIfUnusedPreStep(bundleName))
				.Catch(ex =>
			{
					LogManager.Current.GetLogger("AssetCache").Error("{0}", ex);
				});
			if (this.prefabToBundleMap.ContainsKey(assetName))
			{
				this.assetUnloadPromisesByName[assetName] = pendingUnloadTask;
			}
			return pendingUnloadTask;
		}
	}

	private IPromise<T> LoadAndCacheAssetDeferred(string assetName, string bundleName)
	{
		// The count is raised before the fetch starts, so a bundle-unload check that runs
		// meanwhile sees the bundle as in use.
		this.IncrementRefCount(assetName, bundleName);
		var pendingLoadTask = LoadAssetFromBundleDeferred(assetName, bundleName)
			.Then(loadedAsset =>
			{
				lock (this.lockObject)
				{
					this.loadPromisesByName.Remove(assetName);
					this.assetCache[assetName] = loadedAsset;
					this.prefabToBundleMap[assetName] = bundleName;
				}
			return loadedAsset;
			})
			.Catch(exception =>
			{
				// A failed load undoes its increment and rethrows, so callers still see the
				// failure.
				this.DecrementRefCount(bundleName);
				lock (this.lockObject)
				{
					this.loadPromisesByName.Remove(assetName);
				}
				throw exception;
			});
		lock (this.lockObject)
		{
			// If the fetch finished synchronously, the Then callback has already run and removed
			// the entry; adding it now would leave a completed promise in the table.
			if (pendingLoadTask.IsPending)
			{
				this.loadPromisesByName.Add(assetName, pendingLoadTask);
			}
		}
		return pendingLoadTask;
	}

	private IPromise<T> LoadAssetFromBundleDeferred(string assetName, string bundleName)
	{
		lock (this.lockObject)
		{
			IPromise pendingUnloadTask;
			// While the bundle is being unloaded, the fetch is chained after that unload finishes.
			if (this.unloadPromisesByName.TryGetValue(bundleName, out pendingUnloadTask))
			{
				return pendingUnloadTask.ThenWaitFor(this.unityScheduler, () => AssetBundleUtils.FetchAssetDeferred<T>(assetName));
			}
		}
		return Deferred.StartWaitFor(this.unityScheduler, () => AssetBundleUtils.FetchAssetDeferred<T>(assetName));
	}

	private void IncrementRefCount(string assetName, string bundleName)
	{
		if (!this.UnloadUnusedBundles)
		{
			return;
		}
		lock (this.lockObject)
		{
			int refCount;
			if (!this.bundleRefCounts.TryGetValue(bundleName, out refCount))
			{
				refCount = 0;
			}
			this.bundleRefCounts[bundleName] = refCount + 1;
		}
	}

	private void DecrementRefCount(string bundleName)
	{
		if (!this.UnloadUnusedBundles)
		{
			return;
		}
		lock (this.lockObject)
		{
			int refCount;
			// The count may not go below zero; an absent or zero count throws.
			if (!this.bundleRefCounts.TryGetValue(bundleName, out refCount) || refCount <= 0)
			{
				throw new System.InvalidOperationException("Error: 0 refcount found while decrementing bundle: " + bundleName);
			}
			this.bundleRefCounts[bundleName] = refCount - 1;
		}
	}

	/// <summary>
	/// Errors are logged, not thrown, and the count is lowered in finally even when the asset was
	/// not cached, so the queued chain still reaches the bundle check.
	/// </summary>
	private void UnloadAssetFromCache(string assetName, string bundleName)
	{
		lock (this.lockObject)
		{
			try
			{
				T loadedAsset;
				if (!this.TryGetLoadedAsset(assetName, out loadedAsset))
				{
					throw new System.InvalidOperationException(string.Format("Asset {0} in bundlename {1} cannot be unloaded because it is not in the cache.", assetName, bundleName));
				}
				this.assetCache.Remove(assetName);
				this.prefabToBundleMap.Remove(assetName);
				if (this.DestroyIndividualAssets)
				{
					this.DestroyAsset(loadedAsset);
				}
			}
			catch (System.Exception ex)
			{
                log.Error(ex.ToString());
			}
			finally
			{
				try
				{
					this.DecrementRefCount(bundleName);
				}
				catch (System.Exception ex)
				{
                    log.Error(ex.ToString());
				}
			}
		}
	}

	private void DestroyAsset(T asset)
	{
		Resources.UnloadAsset(asset);
	}

	/// <summary>
	/// Protected virtual hook, so a subclass can run its own work before or instead of the bundle
	/// unload.
	/// </summary>
	protected virtual IPromise UnloadAssetBundleIfUnusedPreStep(string bundleName)
	{
		return UnloadAssetBundleIfUnusedDeferred(bundleName);
	}

	private IPromise UnloadAssetBundleIfUnusedDeferred(string bundleName)
	{
		if (!this.UnloadUnusedBundles)
		{
			return Promise.Success;
		}
		lock (this.lockObject)
		{
			int refCount;
			// Only a bundle with a tracked count of zero is unloaded; a bundle with no entry, or
			// one still in use, stays loaded.
			if (!this.bundleRefCounts.TryGetValue(bundleName, out refCount) || refCount > 0)
			{
				return Promise.Success;
			}
			var assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();
			var pendingUnloadTask = assetBundleManager.UnloadAssetBundleDeferred(bundleName).Then(() =>
			{
				lock (this.lockObject)
				{
					this.unloadPromisesByName.Remove(bundleName);
					this.bundleRefCounts.Remove(bundleName);
				}
			});
			// Same synchronous-completion guard as in LoadAndCacheAssetDeferred.
			if (pendingUnloadTask.IsPending)
			{
				this.unloadPromisesByName.Add(bundleName, pendingUnloadTask);
			}
			return pendingUnloadTask;
		}
	}
}
