/*
 * Loads and unloads Unity asset bundles and the assets inside them, returning promises and keeping
 * one table of loaded bundles that every request reads and writes. A bundle load first expands the
 * requested IDs to include all transitive dependencies from the resource database. It then either
 * returns bundles already in the table or asks the residency manager to make each one resident,
 * and it never starts a second loader call for a bundle that is already loaded or still loading.
 * Asset loads look up each asset's database entry and feed the requests through a coroutine on the
 * Unity task scheduler, which caps loads in flight at Options.AssetLoadConcurrency across all
 * requests. Unloads skip bundles that are not in the table and remove each one only after its
 * unloader call succeeds. Every public entry point goes through a promise cache keyed by its
 * request list, and one lock guards the loaded-bundle table and the table of loads in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Turbine.Collections;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.Assets
{
    /// <summary>
    /// Implements a thread-safe caching asset bundle manager with thread-safe deduplication of concurrent load/unload requests and strong support for
    /// handling complex dependency graphs and their whole lifespan.
    /// </summary>
    public class AssetBundleManager : DisposableObject, IAssetBundleManager
    {
        /// <summary>
        /// Bundles whose load finished without error, keyed by resource ID. The load and unload
        /// paths touch it only under loadedAssetBundlesLock: entries are written when a load
        /// settles and removed when an unload succeeds.
        /// </summary>
        private readonly IDictionary<ResourceId, AssetBundle> loadedAssetBundles;
        /// <summary>
        /// The read-only wrapper handed out by LoadedAssetBundles. It is built once in the
        /// constructor from loadedAssetBundles, so callers outside the class cannot add or remove
        /// entries.
        /// </summary>
        private readonly IDictionary<ResourceId, AssetBundle> readOnlyLoadedAssetBundles;
        /// <summary>
        /// Guards both loadedAssetBundles and pendingAssetBundleLoadPromises. The load path checks
        /// and updates the two tables inside one lock block, so no bundle can be looked up as
        /// neither loaded nor loading while another request is moving it between them.
        /// </summary>
        private readonly object loadedAssetBundlesLock = new object();

        private readonly IDictionary<string, string> mappedFilenamesToIDs = new Dictionary<string, string>();

        /// <summary>
        /// Caches bundle-load promises by the expanded ID set. Because the comparer works on the
        /// elements, two separate set instances holding the same elements can match one cache
        /// entry.
        /// </summary>
        private readonly IPromiseCache<IEnumerable<ResourceId>, IEnumerable<AssetBundle>> loadAssetBundlesPromiseCache =
            new ThreadSafePromiseCache<IEnumerable<ResourceId>, IEnumerable<AssetBundle>>(ResourceIdEnumerableKeyComparer.Instance);

        /// <summary>
        /// Loads in flight, one promise per bundle ID. When two overlapping requests both need the
        /// same bundle, the second finds the first one's promise here and waits on it. An entry is
        /// added when a load starts and removed when that promise settles.
        /// </summary>
        private readonly IDictionary<ResourceId, IPromise<AssetBundle>> pendingAssetBundleLoadPromises = new Dictionary<ResourceId, IPromise<AssetBundle>>();
        /// <summary>
        /// A request counter used only to tag log lines; the {0,3} format right-aligns it to three
        /// characters, so request 7 is logged as "[  7]".
        /// </summary>
        private int nextAssetBundlesLoadRequestId;
        /// <summary>
        /// Asset loads in flight across every running LoadAssetsCoroutine, compared against
        /// Options.AssetLoadConcurrency. It is changed only inside those coroutines and in load
        /// callbacks that resume on UnityTaskScheduler.
        /// </summary>
        private int pendingAssetLoads;

        /// <summary>
        /// Caches asset-load promises by the request sequence exactly as the caller passed it.
        /// Unlike bundle loads, the requests are neither expanded nor collected into a set first.
        /// </summary>
        private readonly IPromiseCache<IEnumerable<AssetLoadRequest>, IEnumerable<UnityEngine.Object>> loadAssetsPromiseCache =
            new ThreadSafePromiseCache<IEnumerable<AssetLoadRequest>, IEnumerable<UnityEngine.Object>>(AssetLoadRequestEnumerableKeyComparer.Instance);

        /// <summary>
        /// Caches unload promises by the caller's ID sequence. The comparer is the same one the
        /// bundle-load cache uses.
        /// </summary>
        private readonly IPromiseCache<IEnumerable<ResourceId>> unloadAssetBundlesPromiseCache =
            new ThreadSafePromiseCache<IEnumerable<ResourceId>>(ResourceIdEnumerableKeyComparer.Instance);

        /// <summary>
        /// Create the asset bundle manager instance.
        /// </summary>
        public AssetBundleManager(AssetBundleManagerOptions options,
                                  IResourceDatabase resourceDatabase,
                                  IResourceManager resourceManager,
                                  IResourceResidencyManager resoruceResidencyManager,
                                  IUnityTaskScheduler uniytTaskScheduler,
                                  IAssetBundleLoader assetBundleLoader = null,
                                  IAssetBundleUnloader assetBundleUnloader = null,
                                  IAssetLoader assetLoader = null,
                                  ILogManager logManager = null)
        {
            // The five required collaborators are checked here. The loaders, unloader and log
            // manager may be null, because defaults are built for them below.
            Guard.Argument.IsNotNull(options, nameof(options));
            Guard.Argument.IsNotNull(resourceDatabase, nameof(resourceDatabase));
            Guard.Argument.IsNotNull(resourceManager, nameof(resourceManager));
            Guard.Argument.IsNotNull(resoruceResidencyManager, nameof(resoruceResidencyManager));
            Guard.Argument.IsNotNull(uniytTaskScheduler, nameof(uniytTaskScheduler));

            // logManager may arrive as null. The result of EnsureInstance is what the logger and
            // the default helpers below are given.
            logManager = logManager.EnsureInstance();
            Logger = logManager.GetLogger(GetType());
            Options = options;
            ResourceDatabase = resourceDatabase;
            ResourceManager = resourceManager;
            UnityTaskScheduler = uniytTaskScheduler;
            ResourceResidencyManager = resoruceResidencyManager;
            // Each default helper is built only when the caller injected none. The bundle loader
            // and the asset loader share this manager's Unity task scheduler.
            AssetBundleLoader = assetBundleLoader ?? new AssetBundleLoader(UnityTaskScheduler, logManager);
            AssetBundleUnloader = assetBundleUnloader ?? new AssetBundleUnloader(logManager);
            AssetLoader = assetLoader ?? new AssetLoader(UnityTaskScheduler, logManager);
            loadedAssetBundles = new Dictionary<ResourceId, AssetBundle>();
            readOnlyLoadedAssetBundles = ReadOnlyCollectionUtils.Create(loadedAssetBundles);
        }

        /// <summary>
        /// Called whenever the asset bundle manager is disposed.
        /// </summary>
        protected override void OnDisposed()
        {
            // The base disposal runs before any bundle is released.
            base.OnDisposed();

            // Unload all asset bundles here, just to be safe.
            foreach (var kvp in loadedAssetBundles)
            {
                // A try block per bundle, so a throw from the database lookup or the unloader is
                // logged and the loop moves on to the next bundle.
                try
                {
                    var entry = ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(kvp.Key);
                    AssetBundleUnloader.UnloadAssetBundle(entry, kvp.Value, true);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to unload asset bundle \"{0}\" while disposing: {1}", kvp.Key, ex);
                }
            }

            // The table is cleared once, after the loop. Removing entries while the foreach
            // enumerates the same dictionary would make the enumerator throw.
            loadedAssetBundles.Clear();
        }

        /// <inheritdoc />
        public AssetBundleManagerOptions Options { get; }

        /// <inheritdoc />
        public IResourceDatabase ResourceDatabase { get; }

        /// <inheritdoc />
        public IResourceManager ResourceManager { get; }

        /// <inheritdoc />
        public IUnityTaskScheduler UnityTaskScheduler { get; }

        /// <inheritdoc />
        public IResourceResidencyManager ResourceResidencyManager { get; }

        /// <inheritdoc />
        public IAssetBundleLoader AssetBundleLoader { get; }

        /// <inheritdoc />
        public IAssetBundleUnloader AssetBundleUnloader { get; }

        /// <inheritdoc />
        public IAssetLoader AssetLoader { get; }

        /// <summary>
        /// The logging manager.
        /// </summary>
        public ILogger Logger { get; }

        /// <summary>
        /// Pairs a requested asset ID and its requested type with the database entry found for that
        /// ID. The missing-entry check and the load queue then both work on a single record per
        /// request.
        /// </summary>
        private struct AssetLoadRequestWithMetadata
        {
            public ResourceId AssetId;
            public IAssetInfoMetadata Metadata;
            public Type RequestedType;

            public AssetLoadRequestWithMetadata(ResourceId assetId, Type requestedType, IAssetInfoMetadata assetMetadata)
            {
                AssetId = assetId;
                Metadata = assetMetadata;
                RequestedType = requestedType;
            }
        }

        /// <summary>
        /// Provides key-safe hash and equality services for enumerables of resource IDs.
        /// </summary>
        private class ResourceIdEnumerableKeyComparer : IEqualityComparer<IEnumerable<ResourceId>>
        {
            /// <summary>
            /// The common instance.
            /// </summary>
            public static readonly IEqualityComparer<IEnumerable<ResourceId>> Instance = new ResourceIdEnumerableKeyComparer();

            /// <inheritdoc />
            public bool Equals(IEnumerable<ResourceId> x, IEnumerable<ResourceId> y)
            {
                // Equality compares the elements rather than the enumerable instances, so a
                // freshly built list or set can match a cache entry created by an earlier call.
                return x.SafeSequenceEqual(y);
            }

            /// <inheritdoc />
            public int GetHashCode(IEnumerable<ResourceId> obj)
            {
                // The hash is built from the elements as well. It has to stay consistent with
                // Equals above, or equal keys would land in different cache slots and never match.
                return HashUtils.GenerateEnumerable(obj);
            }
        }

        /// <summary>
        /// Provides key-safe hash and equality services for enumerables of asset load requests.
        /// </summary>
        private class AssetLoadRequestEnumerableKeyComparer : IEqualityComparer<IEnumerable<AssetLoadRequest>>
        {
            /// <summary>
            /// The common instance.
            /// </summary>
            public static readonly IEqualityComparer<IEnumerable<AssetLoadRequest>> Instance = new AssetLoadRequestEnumerableKeyComparer();

            /// <inheritdoc />
            public bool Equals(IEnumerable<AssetLoadRequest> x, IEnumerable<AssetLoadRequest> y)
            {
                // Compares asset request sequences element by element, so a new enumerable with
                // the same requests can reuse a cached promise.
                return x.SafeSequenceEqual(y);
            }

            /// <inheritdoc />
            public int GetHashCode(IEnumerable<AssetLoadRequest> obj)
            {
                // Hashes over the elements, to agree with the element-wise Equals above.
                return HashUtils.GenerateEnumerable(obj);
            }
        }

        /// <summary>
        /// Occurs when an asset bundle has been loaded.
        /// </summary>
        public event EventHandler<AssetBundleLoadedEventArgs> AssetBundleLoaded;

        /// <summary>
        /// Raises the <see cref="AssetBundleLoaded"/> event.
        /// </summary>
        protected virtual void OnAssetBundleLoaded(AssetBundleLoadedEventArgs args)
        {
            // Does nothing when no handler is attached. It is called from a load callback outside
            // the lock, so handlers run on whichever thread settles that bundle's load promise.
            AssetBundleLoaded?.Invoke(this, args);
        }

        /// <summary>
        /// Occurs when an asset bundle has been unloaded.
        /// </summary>
        public event EventHandler<AssetBundleEventArgs> AssetBundleUnloaded;

        /// <summary>
        /// Raises the <see cref="AssetBundleUnloaded"/> event.
        /// </summary>
        protected virtual void OnAssetBundleUnloaded(AssetBundleEventArgs args)
        {
            // Raised from an unload promise callback after the bundle has been removed from the
            // table, and outside the lock.
            AssetBundleUnloaded?.Invoke(this, args);
        }

        /// <inheritdoc />
        public IDictionary<ResourceId, AssetBundle> LoadedAssetBundles => readOnlyLoadedAssetBundles;

        /// <inheritdoc />
        public IPromise<IEnumerable<AssetBundle>> LoadAssetBundlesDeferred(IEnumerable<ResourceId> requests,
                                                                           int priority = 0,
                                                                           CancellationToken? cancellationToken = null)
        {
            // The current value is taken as this request's log tag and the counter is then
            // advanced. The tag appears only in log output.
            var assetBundlesLoadRequestId = nextAssetBundlesLoadRequestId;
            Interlocked.Increment(ref nextAssetBundlesLoadRequestId);

            // The ID list is sorted and joined only when trace logging is on, so the sort and
            // string work are skipped otherwise. Sorting with ResourceId.ValueComparer keeps the
            // logged order the same whatever order the caller used.
            if (Logger.IsTraceEnabled())
            {
                Logger.Trace("[{0,3}] Request to load asset bundles: {1}",
                             assetBundlesLoadRequestId,
                             string.Join(", ", requests.OrderBy(r => r.Value, ResourceId.ValueComparer).Select(r => r.Value).ToArray()));
            }

            // Adds every transitive dependency. For example, a request for A, where A depends on B
            // and B depends on C, becomes the set {A, B, C}.
            var requestsAndDependencies = ExpandAllAssetBundleRequestsDependencies(requests);

            if (Logger.IsTraceEnabled())
            {
                // Logs only the added dependencies, meaning the expanded set minus the caller's
                // IDs. With the example above that is B and C.
                Logger.Info("[{0,3}] Request dependencies: {1}",
                            assetBundlesLoadRequestId,
                            string.Join(", ",
                                        requestsAndDependencies.Except(requests)
                                                               .OrderBy(r => r.Value, ResourceId.ValueComparer)
                                                               .Select(r => r.Value)
                                                               .ToArray()));
            }

            // The cache key is the expanded set, not the caller's list. If A depends on B, then a
            // request for A and a request for A and B both become {A, B}. When the cache hands
            // back an existing promise, it carries the priority, log tag and cancellation token of
            // the call that created it.
            return loadAssetBundlesPromiseCache.Get(requestsAndDependencies, () => CreateLoadAssetBundlesPromise(requestsAndDependencies, priority, assetBundlesLoadRequestId, cancellationToken));
        }

        /// <summary>
        /// Creates the actual asset bundle loading promise.
        /// </summary>
        private IPromise<IEnumerable<AssetBundle>> CreateLoadAssetBundlesPromise(IEnumerable<ResourceId> requests,
                                                                                 int priority,
                                                                                 int assetBundlesLoadRequestId,
                                                                                 CancellationToken? cancellationToken = null)
        {
            return Deferred.StartWaitFor<IEnumerable<AssetBundle>>(
                () =>
                {
                    // Disposal is checked when this body runs, not when the request was made.
                    CheckDisposed();
                    Guard.Argument.IsNotNull(requests, nameof(requests));

                    // Counts this request's bundles between ItemStarted and the settling of their
                    // load. The callbacks share it through closure capture, and it is read only
                    // for trace output.
                    var pendingAssetBundleLoads = 0;
                    if (Logger.IsTraceEnabled())
                    {
                        Logger.Trace("[{0,3}] Loading asset bundles: {1}",
                                     assetBundlesLoadRequestId,
                                     string.Join(", ", requests.OrderBy(r => r.Value, ResourceId.ValueComparer).Select(r => r.Value).ToArray()));
                    }

                    // Check whether all asset bundles have been previously loaded.
                    var allPreviouslyLoaded = GetLoadedAssetsBundles(requests);
                    // A non-null list means every ID was already in the table, so the residency
                    // manager is never called. The bundles come back in the order the set
                    // enumerates. An empty set also takes this path and succeeds with an empty
                    // list.
                    if (allPreviouslyLoaded != null)
                    {
                        Logger.Trace("[{0,3}] Asset bundles already loaded.", assetBundlesLoadRequestId);
                        return Promise<IEnumerable<AssetBundle>>.FromValue(allPreviouslyLoaded);
                    }

                    // Otherwise, create the resource residency promise.
                    var assetBundleResourceInfoCollection = requests.Select(assetBundleId => new
                                                                                             {
                                                                                                 AssetBundleId = assetBundleId,
                                                                                                 ResourceMetadata = (IResourceMetadata)ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(assetBundleId)
                                                                                             });

                    // Collects every ID without a database entry, so the exception names all
                    // missing bundles at once rather than stopping at the first one.
                    var missingAssetBundleResourceIds = assetBundleResourceInfoCollection.Where(assetBundleResourceInfo => assetBundleResourceInfo.ResourceMetadata == null).Select(assetBundleResourceInfo => assetBundleResourceInfo.AssetBundleId).ToList();
                    if (missingAssetBundleResourceIds.Any())
                    {
                        var errorMessage = string.Format("Failed to locate the resources for the following asset bundles: {0}", string.Join(", ", missingAssetBundleResourceIds.Select(ftr => ftr.Value).ToArray()));
                        Logger.Error("[{0,3}] {1}", assetBundlesLoadRequestId, errorMessage);
                        throw new AssetBundleResourceException(missingAssetBundleResourceIds, errorMessage);
                    }

                    // The position of each entry in this list is the index the residency callbacks
                    // receive, and it is the slot in requestLoadedAssetBundles where that bundle
                    // is stored.
                    var assetBundleMetadatas = assetBundleResourceInfoCollection.Select(abri => abri.ResourceMetadata).ToList();
                    var requestLoadedAssetBundles = new AssetBundle[assetBundleMetadatas.Count];

                    // Totals for the progress object. For example, three bundles where two report
                    // sizes of 100 and 300 and the third reports no size give a total count of 3,
                    // a total size of 400, and 1 bundle without a size.
                    var totalAssetBundles = assetBundleMetadatas.Count();
                    var totalSizeOfAssetBundles = assetBundleMetadatas.OfType<IResourceMetadataWithSize>().Sum(rmd => rmd.Size);
                    var assetBundlesToUpdateCount = assetBundleMetadatas.Count(rmd => !(rmd is IResourceMetadataWithSize));
                    var progress = new LoadAssetBundlesProgress(totalAssetBundles, totalSizeOfAssetBundles, assetBundlesToUpdateCount);
                    // The promise this method returns. It succeeds once on the Unity task
                    // scheduler, or fails from the first load error, a callback exception, or the
                    // residency call failing.
                    var deferred = new Deferred<IEnumerable<AssetBundle>>();

                    // Timing is used only for the completion trace.
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();

                    // The residency manager receives the metadata in list order and calls back per
                    // item. ProgressFactory hands it the same progress object this method reports,
                    // and the caller's token is passed through.
                    ResourceResidencyManager.MakeResourcesResidentDeferred(new MakeResourcesResidentRequest
                                                                           {
                                                                               Priority = priority,
                                                                               ResourceMetadatas = assetBundleMetadatas,
                                                                               ItemStarted = (assetBundleMetadata, assetBundleMetadataIndex, itemCancellationToken) =>
                                                                                             {
                                                                                                 // Once the deferred has already settled, for example
                                                                                                 // failed by another bundle, any item that starts
                                                                                                 // afterwards is refused with
                                                                                                 // OperationCanceledException instead of being
                                                                                                 // loaded.
                                                                                                 if (deferred.Promise.IsCompleted)
                                                                                                 {
                                                                                                     Logger.Trace("[{0,3}] Aborting asset bundle request \"{1}\".", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId);
                                                                                                     return Promise.FromException(new OperationCanceledException());
                                                                                                 }

                                                                                                 Logger.Trace("[{0,3}] Initializing asset bundle request \"{1}\".", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId);

                                                                                                 // Interlocked is used so the count stays correct if
                                                                                                 // items start on different threads.
                                                                                                 Interlocked.Increment(ref pendingAssetBundleLoads);
                                                                                                 return Promise.Success;
                                                                                             },
                                                                               ItemCompleted = (assetBundleMetadata, assetBundleMetadataIndex, path, itemCancellationToken) =>
                                                                                             {
                                                                                                 // The decrement balances the increment made in
                                                                                                 // ItemStarted, because this item will never reach
                                                                                                 // the load callback that normally decrements.
                                                                                                 if (deferred.Promise.IsCompleted)
                                                                                                 {
                                                                                                     Interlocked.Decrement(ref pendingAssetBundleLoads);
                                                                                                     Logger.Trace("[{0,3}] Aborting asset bundle request \"{1}\" completion.", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId);
                                                                                                     return Promise.FromException(new OperationCanceledException());
                                                                                                 }

                                                                                                 AssetBundle loadedAssetBundle;
                                                                                                 IPromise<AssetBundle> promise;
                                                                                                 // The whole lookup happens inside one lock, in three
                                                                                                 // cases: already loaded gives a completed promise;
                                                                                                 // already loading reuses the stored promise;
                                                                                                 // otherwise a loader call is started and registered.
                                                                                                 // Without the lock, two requests could both see the
                                                                                                 // bundle as absent and load it twice.
                                                                                                 lock (loadedAssetBundlesLock)
                                                                                                 {
                                                                                                     if (loadedAssetBundles.TryGetValue(assetBundleMetadata.ResourceId, out loadedAssetBundle))
                                                                                                     {
                                                                                                         Logger.Trace("[{0,3}] Asset bundle \"{1}\" already loaded from: {2}", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId, path);
                                                                                                         promise = Promise.FromValue(loadedAssetBundle);
                                                                                                     }
                                                                                                     else if (pendingAssetBundleLoadPromises.TryGetValue(assetBundleMetadata.ResourceId, out promise))
                                                                                                     {
                                                                                                         Logger.Trace("[{0,3}] Asset bundle \"{1}\" already being loaded from: {2}", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId, path);
                                                                                                     }
                                                                                                     else
                                                                                                     {
                                                                                                         Logger.Trace("[{0,3}] Asset bundle \"{1}\" loading from: {2}", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId, path);
                                                                                                         // The loader is called with the path the residency
                                                                                                         // manager supplied for this item. The promise is
                                                                                                         // stored before the lock is released, so any later
                                                                                                         // request for this bundle takes the middle branch.
                                                                                                         promise = AssetBundleLoader.LoadAssetBundleDeferred((IAssetBundleMetadata)assetBundleMetadata, path);
                                                                                                         pendingAssetBundleLoadPromises.Add(assetBundleMetadata.ResourceId, promise);
                                                                                                     }
                                                                                                 }

                                                                                                 // Runs on both success and failure. Each request
                                                                                                 // waiting on a shared load attaches its own
                                                                                                 // callback, so a single load settles every request
                                                                                                 // that needed that bundle.
                                                                                                 promise.Always((assetBundle, exc) =>
                                                                                                                {
                                                                                                                    try
                                                                                                                    {
                                                                                                                        Interlocked.Decrement(ref pendingAssetBundleLoads);

                                                                                                                        AssetBundleLoadedEventArgs args;
                                                                                                                        lock (loadedAssetBundlesLock)
                                                                                                                        {
                                                                                                                            // Logged inside the lock, after the decrement, so it
                                                                                                                            // shows this request's remaining count.
                                                                                                                            Logger.Trace("[{0,3}] Pending asset bundles: {1}", assetBundlesLoadRequestId, pendingAssetBundleLoads);

                                                                                                                            // Every request sharing this promise calls Remove.
                                                                                                                            // Only the first one finds the entry; the later
                                                                                                                            // calls return false and change nothing.
                                                                                                                            pendingAssetBundleLoadPromises.Remove(assetBundleMetadata.ResourceId);

                                                                                                                            // Only the first failure fails the deferred. Later
                                                                                                                            // failures are logged, but the promise has already
                                                                                                                            // settled.
                                                                                                                            if (exc != null)
                                                                                                                            {
                                                                                                                                Logger.Error("[{0,3}] Failed to load asset bundle \"{1}\": {2}", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId, exc);
                                                                                                                                if (!deferred.Promise.IsCompleted)
                                                                                                                                {
                                                                                                                                    deferred.Fail(exc);
                                                                                                                                }
                                                                                                                                return;
                                                                                                                            }

                                                                                                                            Logger.Trace("[{0,3}] Load complete for \"{1}\"", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId);
                                                                                                                            // Assigning through the indexer overwrites an
                                                                                                                            // existing entry instead of throwing. This matters
                                                                                                                            // when several requests waiting on one promise each
                                                                                                                            // record the same bundle. The removal above and this
                                                                                                                            // insert share one lock block.
                                                                                                                            loadedAssetBundles[assetBundleMetadata.ResourceId] = assetBundle;
                                                                                                                        }

                                                                                                                        // Each index is written only by its own item's
                                                                                                                        // callback, so the array ends up in metadata-list
                                                                                                                        // order no matter which bundle finishes first.
                                                                                                                        requestLoadedAssetBundles[assetBundleMetadataIndex] = assetBundle;
                                                                                                                        // Progress, the notification and the event all
                                                                                                                        // happen outside the lock, so a slow handler does
                                                                                                                        // not block other loads from updating the tables.
                                                                                                                        progress.AddLoadedAssetBundle();
                                                                                                                        deferred.Notify(progress.ReadOnlyView);
                                                                                                                        args = new AssetBundleLoadedEventArgs((IAssetBundleMetadata)assetBundleMetadata, assetBundle);
                                                                                                                        OnAssetBundleLoaded(args);

                                                                                                                        // If we've been cancelled, terminate here.
                                                                                                                        itemCancellationToken.ThrowIfCancellationRequested();

                                                                                                                        // Checked after every bundle. The progress object
                                                                                                                        // becomes complete only once all of this request's
                                                                                                                        // bundles have been counted.
                                                                                                                        if (progress.IsCompleted)
                                                                                                                        {
                                                                                                                            Logger.Trace("[{0,3}] Request completed in {1}.", assetBundlesLoadRequestId, stopwatch.Elapsed);

                                                                                                                            // Queue the signal of success, to ensure that all other bundles have been
                                                                                                                            // reported via the progress callback.
                                                                                                                            UnityTaskScheduler.QueueTask(() => deferred.Succeed(requestLoadedAssetBundles));
                                                                                                                            return;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    catch (Exception ex)
                                                                                                                    {
                                                                                                                        Logger.Error("[{0,3}] Failed to complete load of {1}: {2}", assetBundlesLoadRequestId, assetBundleMetadata.ResourceId, ex);
                                                                                                                        deferred.Fail(ex);
                                                                                                                    }
                                                                                                                });
                                                                                                 // Returns right away without waiting for the load.
                                                                                                 // The load's real outcome reaches callers only
                                                                                                 // through the deferred.
                                                                                                 return Promise.Success;
                                                                                             },
                                                                               ProgressFactory = resourceMetadatas => progress,
                                                                               CancellationToken = cancellationToken
                                                                           })
                                           .Progress(d => deferred.Notify(progress.ReadOnlyView))
                                           .Catch(exc => deferred.Fail(exc));
                 
                    // Returned while the loads are still running; the callbacks above settle it
                    // later.
                    return deferred.Promise;
                });
        }

        /// <summary>
        /// Gets the requested asset bundles if every one of them is already loaded; otherwise null.
        /// </summary>
        private List<AssetBundle> GetLoadedAssetsBundles(IEnumerable<ResourceId> requests)
        {
            // Starts empty, so an empty request list counts as all loaded; any missing bundle
            // gives null, and the caller then goes on to the full load path.
            List<AssetBundle> previouslyLoaded = new List<AssetBundle>();
            // Locked so the table cannot change partway through the scan, which would mix old and
            // new states.
            lock (loadedAssetBundlesLock)
            {
                foreach (var assetBundleId in requests)
                {
                    AssetBundle assetBundle;
                    // A single missing ID gives null for the whole request, even if the other
                    // bundles are loaded.
                    if (!LoadedAssetBundles.TryGetValue(assetBundleId, out assetBundle))
                    {
                        previouslyLoaded = null;
                        break;
                    }

                    if (previouslyLoaded == null)
                    {
                        previouslyLoaded = new List<AssetBundle>();
                    }
                    previouslyLoaded.Add(assetBundle);
                }
            }
            return previouslyLoaded;
        }

        /// <summary>
        /// Returns a new set with the requested IDs plus every bundle reachable through their
        /// dependency lists, each ID once. The caller's enumerable is only read.
        /// </summary>
        private IEnumerable<ResourceId> ExpandAllAssetBundleRequestsDependencies(IEnumerable<ResourceId> assetBundleIds)
        {
            // Create a copy of the dependencies list so we don't accidentally mutate it in anyone else's scope.
            var fullDependenciesList = new HashSet<ResourceId>(assetBundleIds);
            // Each requested ID is walked, not only new ones. The set starts with all requested
            // IDs, so the Add check in the walk would otherwise skip the dependencies of a
            // requested bundle that another requested bundle also depends on.
            foreach (var assetBundleId in assetBundleIds)
            {
                // The walk adds into fullDependenciesList directly and returns that same set, so
                // this union adds nothing beyond what the walk already added.
                fullDependenciesList.UnionWith(WalkAssetBundleDependencies(assetBundleId, fullDependenciesList));
            }
            return fullDependenciesList;
        }

        /// <summary>
        /// Depth-first walk over the dependency graph, adding into the shared set. For example,
        /// with A depending on B and B on A, starting at A adds B and recurses into it; A is
        /// already in the set, so the walk stops there and the cycle ends.
        /// </summary>
        private HashSet<ResourceId> WalkAssetBundleDependencies(ResourceId assetBundleId, HashSet<ResourceId> fullDependenciesList)
        {
            var assetBundleMetadata = ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(assetBundleId);
            // A bundle with no database entry, or with no dependency list, adds nothing here. A
            // missing entry is reported later, when the load path checks the metadata.
            if (assetBundleMetadata?.Dependencies != null)
            {
                foreach (var dependentAssetBundleId in assetBundleMetadata.Dependencies)
                {
                    // Add returns true only for an ID not yet in the set. That ensures each
                    // bundle's dependencies are walked at most once and that cycles terminate.
                    if (fullDependenciesList.Add(dependentAssetBundleId))
                    {
                        fullDependenciesList.UnionWith(WalkAssetBundleDependencies(dependentAssetBundleId, fullDependenciesList));
                    }
                }
            }
            return fullDependenciesList;
        }

        /// <inheritdoc />
        public IPromise<IEnumerable<UnityEngine.Object>> LoadAssetsDeferred(IEnumerable<AssetLoadRequest> requests,
                                                                            CancellationToken? cancellationToken = null)
        {
            if (Logger.IsTraceEnabled())
            {
                // Requests are sorted by ID only for this trace line; the cache key below keeps
                // the caller's order.
                Logger.Trace($"Request to load assets: {string.Join(", ", requests.OrderBy(r => r.ResourceId.Value, ResourceId.ValueComparer).Select(r => r.ResourceId.Value).ToArray())}");
            }

            // Two calls share a promise only when their request sequences compare equal element by
            // element, in the order given.
            return loadAssetsPromiseCache.Get(requests, () => CreateLoadAssetsPromise(requests, cancellationToken));
        }

        /// <summary>
        /// Creates the actual asset loading promise.
        /// </summary>
        private IPromise<IEnumerable<UnityEngine.Object>> CreateLoadAssetsPromise(IEnumerable<AssetLoadRequest> requests,
                                                                                  CancellationToken? cancellationToken = null)
        {
            return Deferred.StartWaitFor(() =>
                                         {
                                             // Disposal is checked when the body runs, as in the
                                             // bundle-load path.
                                             CheckDisposed();
                                             Guard.Argument.IsNotNull(requests, nameof(requests));

                                             if (Logger.IsTraceEnabled())
                                             {
                                                 Logger.Trace($"Creating promise for request to load assets: {string.Join(", ", requests.OrderBy(r => r.ResourceId.Value, ResourceId.ValueComparer).Select(r => r.ResourceId.Value).ToArray())}");
                                             }

                                             // Lazy, so the database lookups run once for the
                                             // missing check and again when the queue is filled.
                                             var requestsWithAssetInformation = requests.Select(request => new AssetLoadRequestWithMetadata(request.ResourceId,
                                                                                                                                            request.RequestedType,
                                                                                                                                            ResourceDatabase.GetEntry<AssetInfoResourceDatabaseEntry>(request.ResourceId)));

                                             // Collects every asset ID that has no database entry
                                             // and throws one AssetResourceException naming all of
                                             // them.
                                             var missingAssetInfoResourceIds = requestsWithAssetInformation.Where(assetInfo => assetInfo.Metadata == null).Select(assetInfo => assetInfo.AssetId).ToList();
                                             if (missingAssetInfoResourceIds.Any())
                                             {
                                                 var errorMessage = string.Format("Failed to load the asset metadata for the following assets: {0}", string.Join(", ", missingAssetInfoResourceIds.Select(ua => ua.Value).ToArray()));
                                                 Logger.Error(errorMessage);
                                                 throw new AssetResourceException(missingAssetInfoResourceIds, errorMessage);
                                             }

                                             // The queue keeps the caller's order. The coroutine
                                             // numbers requests as it dequeues them, so each
                                             // result slot matches the request's original
                                             // position.
                                             var assetRequestQueue = new Queue<AssetLoadRequestWithMetadata>(requestsWithAssetInformation);
                                             var deferred = new Deferred<IEnumerable<UnityEngine.Object>>();

                                             var progress = new LoadAssetsProgress(assetRequestQueue.Count);

                                             // The coroutine runs on the Unity task scheduler, and
                                             // a missing token becomes CancellationToken.None. The
                                             // promise is returned before any asset has loaded.
                                             UnityTaskScheduler.StartCoroutine(LoadAssetsCoroutine(deferred, progress, assetRequestQueue, cancellationToken ?? CancellationToken.None));
                                             return deferred.Promise;
                                         });
        }

        /// <summary>
        /// Loads assets in efficient smaller steps.
        /// </summary>
        private IEnumerable LoadAssetsCoroutine(Deferred<IEnumerable<UnityEngine.Object>> deferred, LoadAssetsProgress progress, Queue<AssetLoadRequestWithMetadata> queue, CancellationToken cancellationToken)
        {
            // One null slot per request, so loads that finish out of order can still write their
            // result by index.
            var loadedAssets = Enumerable.Repeat((UnityEngine.Object)null, queue.Count).ToList();
            var nextAssetIndex = 0;
            var totalLoadingAssets = queue.Count;
            var totalAssetsLoaded = 0;
            // Each pass starts as many loads as the limit allows and then waits. The loop ends
            // once the deferred settles.
            while (!deferred.Promise.IsCompleted)
            {
                try
                {
                    // pendingAssetLoads is shared by every coroutine, so the cap applies across
                    // the whole manager. For example, with AssetLoadConcurrency 4 and another
                    // request holding 3 slots, this pass starts one load.
                    while ((queue.Count > 0) && (pendingAssetLoads < Options.AssetLoadConcurrency))
                    {
                        // Cancellation is checked before each dequeue, so no new load starts after
                        // a cancel.
                        cancellationToken.ThrowIfCancellationRequested();

                        var assetRequestWithMetadata = queue.Dequeue();
                        var assetIndex = nextAssetIndex++;

                        Logger.Trace("Loading asset \"{0}\".", assetRequestWithMetadata.Metadata.ResourceId);

                        // The slot is taken before the call, so a load that completes at once
                        // still sees its own increment when it decrements.
                        pendingAssetLoads++;
                        // The callback resumes on UnityTaskScheduler, the same scheduler that runs
                        // this coroutine, so the counters and the result list are updated from
                        // there.
                        AssetLoader.LoadAssetDeferred(this, assetRequestWithMetadata.Metadata, assetRequestWithMetadata.RequestedType)
                                   .ThenResumeOn(UnityTaskScheduler)
                                   .Always((asset, exc) =>
                                           {
                                               // Both counters are updated before the cancellation
                                               // check, so a cancelled load still frees its slot
                                               // and counts as finished.
                                               pendingAssetLoads--;
                                               ++totalAssetsLoaded;
                                               cancellationToken.ThrowIfCancellationRequested();

                                               if (exc != null)
                                               {
                                                   // Only the exception message is logged, but the full
                                                   // exception is what fails the deferred.
                                                   Logger.Error("Failed to load asset \"{0}\":\n\n{1}", assetRequestWithMetadata.Metadata.ResourceId, exc.Message);
                                                   if (!deferred.Promise.IsCompleted)
                                                   {
                                                       deferred.Fail(exc);
                                                   }
                                                   return;
                                               }

                                               Logger.Trace("Loaded asset \"{0}\".", assetRequestWithMetadata.Metadata.ResourceId);

                                               // Writes into the slot chosen at dequeue time.
                                               loadedAssets[assetIndex] = asset;
                                               progress.AddAssetLoaded();

                                               deferred.Notify(progress.ReadOnlyView);
                                           });
                    }

                    // A cancellation requested during this pass fails the request before any
                    // waiting starts.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    deferred.Fail(ex);
                    yield break;
                }

                // Only this coroutine calls Succeed, and it stops right after doing so, so a
                // settled promise at this point means the request failed.
                if (deferred.Promise.IsCompleted)
                {
                    Logger.Error("Asset load has failed: {0}", deferred.Promise.Exception);
                    yield break;
                }

                // If we've loaded everything, we're done here.
                if ((queue.Count == 0) && (totalAssetsLoaded == totalLoadingAssets))
                {
                    Logger.Trace("Asset load has completed for {0} asset bundle{1}.", progress.TotalAssetsToLoad, StringUtils.Pluralize(progress.TotalAssetsToLoad));
                    // The list is in request order and has one entry per request.
                    deferred.Succeed(loadedAssets);
                    yield break;
                }

                // Wait until another asset can be started or all pending loads have finished.
                while (((queue.Count > 0) && (pendingAssetLoads >= Options.AssetLoadConcurrency)) ||
                       ((queue.Count == 0) && (totalAssetsLoaded < totalLoadingAssets)))
                {
                    // C# does not allow yield return inside a try block that has a catch clause,
                    // so only the cancellation check is wrapped and the yield comes after it.
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        if (!deferred.Promise.IsCompleted)
                        {
                            deferred.Fail(ex);
                        }
                        // Leaves the wait. The outer loop then finds the promise settled and the
                        // coroutine ends.
                        break;
                    }

                    // Yields null so the scheduler can run the pending load callbacks before the
                    // condition is checked again.
                    yield return null;
                }
            }
        }

        /// <inheritdoc />
        public IPromise UnloadAssetBundlesDeferred(IEnumerable<ResourceId> requests, bool disposeAll = false, CancellationToken? cancellationToken = null)
        {
            if (Logger.IsTraceEnabled())
            {
                // An empty request is logged as "(nothing)" instead of as an empty string.
                var requestDescription = string.Join(", ", requests.Select(bid => bid.ToString()).ToArray());
                Logger.Trace("Unloading asset bundles: {0}", string.IsNullOrEmpty(requestDescription) ? "(nothing)" : requestDescription);
            }

            // The cache key is the caller's sequence before duplicates are removed. disposeAll and
            // the token come from the call that created the cached promise.
            return unloadAssetBundlesPromiseCache.Get(requests, () => CreateUnloadAssetBundlesPromise(requests, disposeAll, cancellationToken));
        }

        /// <summary>
        /// Creates the actual asset bundle unloading promise.
        /// </summary>
        private IPromise CreateUnloadAssetBundlesPromise(IEnumerable<ResourceId> requests, bool disposeAll = false, CancellationToken? cancellationToken = null)
        {
            return Deferred.StartWaitFor(() =>
                                         {
                                             CheckDisposed();
                                             Guard.Argument.IsNotNull(requests, nameof(requests));

                                             // Duplicates are dropped so each bundle is unloaded
                                             // at most once per call. Distinct is lazy and is
                                             // evaluated again each time requests is enumerated
                                             // below.
                                             requests = requests.Distinct();

                                             if (Logger.IsTraceEnabled())
                                             {
                                                 var requestDescription = string.Join(", ", requests.Select(bid => bid.ToString()).ToArray());
                                                 Logger.Trace("Creating promise to unload asset bundles: {0}", string.IsNullOrEmpty(requestDescription) ? "(nothing)" : requestDescription);
                                             }

                                             // An empty request succeeds at once, without taking
                                             // the lock.
                                             if (!requests.Any())
                                             {
                                                 Logger.Trace("UnloadAssetBundles called with no bundles to unload.");
                                                 return Promise.Success;
                                             }

                                             // Check which asset bundles are actually loaded.
                                             List<ResourceId> loadedAssetBundlesToUnload;
                                             // This snapshot can go stale: a bundle unloaded by
                                             // another request after this point is looked up again
                                             // under the lock below and skipped.
                                             lock (loadedAssetBundlesLock)
                                             {
                                                 // ToList runs the lookups while the lock is held, so
                                                 // the snapshot reflects one consistent state of the
                                                 // table.
                                                 loadedAssetBundlesToUnload = requests.Where(bundleToLoad => loadedAssetBundles.ContainsKey(bundleToLoad)).ToList();
                                             }

                                             // None need to be unloaded?
                                             if (!loadedAssetBundlesToUnload.Any())
                                             {
                                                 Logger.Trace("All requested asset bundles already unloaded.");
                                                 return Promise.Success;
                                             }

                                             // Deferred.Sequence receives one promise factory per
                                             // bundle. The Select chain is lazy, so the metadata
                                             // lookup and the locked check below run when Sequence
                                             // enumerates it, not at this point.
                                             return Deferred.Sequence(loadedAssetBundlesToUnload.Select(assetBundleId => new
                                                                                                                        {
                                                                                                                            assetBundleId,
                                                                                                                            metadata = ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>(assetBundleId)
                                                                                                                        })
                                                                                                .Select(data =>
                                                                                                        {
                                                                                                            AssetBundle assetBundle;
                                                                                                            bool loaded;
                                                                                                            lock (loadedAssetBundlesLock)
                                                                                                            {
                                                                                                                loaded = loadedAssetBundles.TryGetValue(data.assetBundleId, out assetBundle);
                                                                                                            }
                                                                                                            // A bundle that is no longer in the table gives null
                                                                                                            // here, and the Where below drops it.
                                                                                                            return loaded ? new { data, assetBundle } : null;
                                                                                                        })
                                                                                                // A bundle another request unloaded since the
                                                                                                // snapshot is skipped.
                                                                                                .Where(d => d != null)
                                                                                                .Select(d => (Func<IPromise>)(() =>
                                                                                                                              {
                                                                                                                                  // When cancellation has been requested, this factory
                                                                                                                                  // throws before its bundle's unload begins.
                                                                                                                                  cancellationToken?.ThrowIfCancellationRequested();
                                                                                                                                  // disposeAll is passed through unchanged to the
                                                                                                                                  // unloader for each bundle.
                                                                                                                                  return AssetBundleUnloader.UnloadAssetBundleDeferred(d.data.metadata, d.assetBundle, disposeAll)
                                                                                                                                                            .Always(exc =>
                                                                                                                                                                    {
                                                                                                                                                                        // Only a successful unload removes the bundle from
                                                                                                                                                                        // the table and raises the event. After a failure
                                                                                                                                                                        // the bundle stays listed as loaded, so a later
                                                                                                                                                                        // unload can try it again.
                                                                                                                                                                        if (exc == null)
                                                                                                                                                                        {
                                                                                                                                                                            lock (loadedAssetBundlesLock)
                                                                                                                                                                            {
                                                                                                                                                                                // Removed under the lock so a concurrent load cannot
                                                                                                                                                                                // interleave with the removal.
                                                                                                                                                                                loadedAssetBundles.Remove(d.data.assetBundleId);
                                                                                                                                                                            }

                                                                                                                                                                            var args = new AssetBundleEventArgs(d.data.metadata);
                                                                                                                                                                            // Raised outside the lock, after the removal, so
                                                                                                                                                                            // handlers that read LoadedAssetBundles no longer
                                                                                                                                                                            // see this bundle.
                                                                                                                                                                            OnAssetBundleUnloaded(args);
                                                                                                                                                                        }
                                                                                                                                                                    });
                                                                                                                              })));
                                         });
        }
    }
}
