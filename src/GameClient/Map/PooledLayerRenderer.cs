/*
 * Base for map layer renderers that keep instances of loaded prefabs in a GameObjectPool and
 * spread their work over time slices. Awake builds the pool and asset cache from the sizes given
 * to the constructor, and Initialize stores the queues and registers a recurring time-sliced
 * update. Subclasses then load prefabs through the cache, take instances from the pool and hand
 * them back. Returned instances are only queued; the time-sliced update deactivates them in
 * batches and lets the pool do its own per-slice work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Turbine;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Diagnostics;

using GameShared.Map;

namespace GameClient.Map {
    public abstract class PooledLayerRenderer : MonoBehaviour, ILayerRenderer {
        /// <summary>
        /// Used as both the asset name and the bundle name when a requested prefab is missing.
        /// </summary>
        protected const string FALLBACK_PREFAB = "poi_disabled_Single_1x1_pf";

        protected Turbine.Logging.ILogger Log {
            get;
            set;
        }

        public Func<MapRect> AreaOfInterest { get; set; }

        public IActionQueue PersistentUpdateQueue { get; private set; }
        public ActionPriorityQueue RequestQueue { get; private set; }
        public ActionPriorityQueue RemoveQueue { get; private set; }

        protected AssetCache<GameObject> assetCache;

        private GameObjectPool instancePool;
        private Queue<GameObject> deactivationQueue = new Queue<GameObject>();

        private int poolInitialSize;
        private float poolGrowthFactor;

        protected PooledLayerRenderer(int poolInitialSize, float poolGrowthFactor) {
            Log = LogManager.GetLogger(GetType());
            this.poolInitialSize = poolInitialSize;
            this.poolGrowthFactor = poolGrowthFactor;
        }

        /// <summary>
        /// Must be called before RequestObject has to defer, since that path needs RequestQueue.
        /// Each call enqueues another persistent update.
        /// </summary>
        public virtual PooledLayerRenderer Initialize(IActionQueue persistentUpdateQueue, ActionPriorityQueue requestQueue, ActionPriorityQueue removeQueue) {
            Guard.Argument.IsNotNull(requestQueue, "requestQueue");
            Guard.Argument.IsNotNull(persistentUpdateQueue, "persistentUpdateQueue");
            Guard.Argument.IsNotNull(removeQueue, "removeQueue");

            this.RequestQueue = requestQueue;
            this.RemoveQueue = removeQueue;
            this.PersistentUpdateQueue = persistentUpdateQueue;

            this.PersistentUpdateQueue.Enqueue((timeConstraint) => {
                TimeSlicedUpdate(timeConstraint);
                return false; // always update
            });

            return this;
        }

        public abstract IPromise Render(IEnumerable<IMapObject> mapObjects);

        public abstract bool IsIdle();

        protected abstract GameObject CreatePoolingParent();

        protected virtual void Awake() {
            // New instances start deactivated and are activated when requested. Returned instances
            // are queued instead of being deactivated at once, so their deactivation is spread
            // over time slices.
            instancePool = new GameObjectPool(new GameObjectPoolOptions {
                PoolingParent = CreatePoolingParent(),
                AllowCreateOnRequest = true,
                MinPoolSize = poolInitialSize,
                GrowthFactor = poolGrowthFactor,
                ObjectCreated = GameObjectPool.Deactivate,
                ObjectRequested = GameObjectPool.Activate,
                ObjectReturned = (template, instance) => {
                    deactivationQueue.Enqueue(instance);
                }
            });

            assetCache = new AssetCache<GameObject>(destroyIndividualAssets: false);
        }

        /// <summary>
        /// Each slice runs the subclass hook, then as many queued deactivations as the time
        /// constraint allows, then the pool's own update. The pool update runs even when the time
        /// has run out.
        /// </summary>
        private void TimeSlicedUpdate(ITimeConstraint timeConstraint, IProfiler profiler = null) {
            OnTimeSlicedUpdate(timeConstraint);

            while(deactivationQueue.Count > 0 && !timeConstraint.HasExpired) {
                Deactivate();
            }

            instancePool.Update(timeConstraint);
        }

        private void Deactivate() {
            GameObject expiredInstance = deactivationQueue.Dequeue();
            PooledGameObject pooledGameObject = expiredInstance.GetComponent<PooledGameObject>();

            // An instance that was returned and then requested again before its turn here is in
            // use, so it stays active and its queue entry is simply dropped.
            if(!pooledGameObject.IsInUse) {
                expiredInstance.SetActive(false);
            }
        }

        protected virtual void OnTimeSlicedUpdate(ITimeConstraint timeConstraint) {
        }

        public IEnumerable<GameObject> GetExpired() {
            return instancePool.GetExpiredList();
        }

        protected IPromise<GameObject> LoadPrefabDeferred(string prefabName, string bundleName) {
            // A missing prefab is logged and replaced with the fallback, so callers get a usable
            // object instead of a failed load.
            if(AssetBundleUtils.HasAsset(prefabName)) {
                return assetCache.LoadAssetDeferred(prefabName, bundleName);
            }

            Log.Error("No prefab {0} in bundle {1}, loading fallback", prefabName, bundleName);
            return LoadFallbackPrefabDeferred();
        }

        protected virtual IPromise<GameObject> LoadFallbackPrefabDeferred() {
            return assetCache.LoadAssetDeferred(FALLBACK_PREFAB, FALLBACK_PREFAB);
        }

        protected GameObject FastRequestObject(GameObject prefab) {
            GameObject instance = null;

            // Returns null when no pooled instance of this prefab is free; unlike RequestObject,
            // it never queues creation.
            if(instancePool.GetAvailableCount(prefab) > 0) {
                instance = instancePool.RequestObject(prefab);
            }

            return instance;
        }

        protected IPromise<GameObject> RequestObject(GameObject prefab, int priority = 0) {
            // A free instance is handed out immediately. Otherwise creation is queued on
            // RequestQueue at the given priority, and the promise resolves when that action runs.
            if(instancePool.GetAvailableCount(prefab) > 0) {
                return Promise<GameObject>.FromValue(instancePool.RequestObject(prefab));
            }
            Deferred<GameObject> deferred = new Deferred<GameObject>();
            Guard.State.IsNotNull(RequestQueue, "Request queue must be initialized.");
            RequestQueue.Enqueue(() => {
                deferred.Succeed(instancePool.RequestObject(prefab));
            }, priority);

            return deferred.Promise;
        }

        protected void ReturnObject(GameObject obj) {
            instancePool.ReturnObject(obj);
        }

        protected bool DestroyObjects(GameObject prefab, ITimeConstraint constraint) {
            return instancePool.DestroyObjects(prefab, constraint);
        }

        protected int GetInUseCount(GameObject prefab) {
            return instancePool.GetInUseCount(prefab);
        }

        protected IPromise UnloadPrefabAndBundleIfUnused(string prefabName) {
            GameObject prefabObject;
            // A prefab missing from the cache is logged and treated as success, and a prefab with
            // instances still in use stays loaded. Otherwise its pooled instances are destroyed
            // and the asset unloaded, with unload errors logged and swallowed.
            if(!assetCache.TryGetLoadedAsset(prefabName, out prefabObject)) {
                Log.Error("Prefab {0} cannot be unloaded because it is not in the cache.", prefabName);
                return Promise.Success;
            }

            if(instancePool.GetInUseCount(prefabObject) > 0) {
                return Promise.Success;
            }

            instancePool.DestroyObjects(prefabObject);

            return assetCache.UnloadAssetDeferred(prefabName).Catch(ex => {
                Log.Error("{0}", ex);
            });
        }
    }
}
