/*
 * Keeps one pooled GameObject attached to each map object, keyed by the map object's instance ID.
 * The constructor resolves the pooling parent, builds the pool and asset cache, and starts loading
 * every prefab the subclass lists. Attach waits on that loading before it looks up the object's
 * prefab, takes an instance from the pool, records it and passes it to SetUp. Detach runs
 * TearDown, returns the instance to the pool and forgets the mapping. Subclasses choose the prefab
 * IDs, bundles, per-object prefab and setup/teardown.
 */
using GameShared;
using GameShared.Map;
using GameShared.Player;
using System.Collections.Generic;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine;

namespace GameClient.Map
{
    public abstract class MapObjectAttachedObjectPool
    {
        private GameObjectPool objectPool;
        protected AssetCache<GameObject> assetCache;

        /// <summary>
        /// Filled only by LoadInitialObjects and read by GetPrefab, so an ID not listed by
        /// GetAllPrefabIDs can never be attached.
        /// </summary>
        private Dictionary<DataID, GameObject> prefabs;

        // Maps map objects with their displayed model inside one of the recycling
        // pools.
        private Dictionary<long, GameObject> displayedObjectsByMapObject;

        /// <summary>
        /// Completes once every prefab from GetAllPrefabIDs is registered. Every Attach that is not
        /// reusing an existing attachment chains from it.
        /// </summary>
        private IPromise loadingPromise;

        protected ITaskScheduler Scheduler
        {
            get { return ImmediateTaskScheduler.Instance; }
        }

        protected ILogger Log { get; set; }

        /// <summary>
        /// Init runs in this base constructor, so subclass overrides of GetPoolingParent,
        /// GetAllPrefabIDs and GetBundleID execute before the subclass constructor body and cannot
        /// rely on fields it assigns.
        /// </summary>
        public MapObjectAttachedObjectPool()
        {
            Init();
        }

        protected abstract ICollection<DataID> GetAllPrefabIDs();
        protected abstract string GetBundleID(DataID objectID);
        protected abstract DataID GetPrefabIDForObject(IMapObject mapObject);
        protected abstract void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject);
        protected abstract void TearDown(GameObject attachedObject);

        /// <summary>
        /// Returns the existing attachment at once if the object already has one. Otherwise the
        /// promise resolves after loading, or rejects if the prefab is unknown or SetUp throws.
        /// </summary>
        public IPromise<GameObject> Attach(IMapObject mapObject, GameObject displayedObject)
        {
            GameObject attachedObject;
            if (displayedObjectsByMapObject.TryGetValue(mapObject.InstanceID, out attachedObject))
            {
                // Reuse this object's existing attachment.
                return Promise<GameObject>
                     .FromValue(attachedObject);
            }

            return loadingPromise
                .ThenWaitFor(() =>
                {
                    return GetPrefab(GetPrefabIDForObject(mapObject));
                })
                .Then((prefab) =>
                {
                    // Two attaches for the same object may both be waiting on loading; the later
                    // one gets the attachment the earlier one made.
                    GameObject existingObject;
                    if (displayedObjectsByMapObject.TryGetValue(mapObject.InstanceID, out existingObject))
                    {
                        return existingObject;
                    }

                    var disabledObject = objectPool.RequestObject(prefab);

                    // Mark that this object is being displayed as an attachment.
                    displayedObjectsByMapObject.Add(mapObject.InstanceID, disabledObject);

                    SetUp(disabledObject, mapObject, displayedObject);

                    return disabledObject;
                })
                .Catch((exception) =>
                {
                    Detach(mapObject);

                    // Placeholders: {0} is the type ID, {1} the exception, {2} the prefab ID,
                    // which is computed again here.
                    Log.Error(string.Format("Exception while loading or displaying object {2} for object {0}: {1}: ",
                        mapObject.TypeID,
                        exception,
                        GetPrefabIDForObject(mapObject)));

                    // Rethrowing keeps the returned promise rejected for the caller after cleanup.
                    throw exception;
                });
        }

        /// <summary>
        /// Called from Init during construction; by default it requires a registered combat map
        /// world UI owner.
        /// </summary>
        protected virtual GameObject GetPoolingParent()
        {
            return GetWorldUICanvas();
        }

        public void Detach(IMapObject mapObject)
        {
            DetachByID(mapObject.InstanceID);
        }

        /// <summary>
        /// A no-op for objects with nothing attached.
        /// </summary>
        public void DetachByID(long mapObjectID)
        {
            GameObject attachedObject;
            if (!TryGetAttachedObject(mapObjectID, out attachedObject))
            {
                return;
            }

            DetachObject(attachedObject);

            // Removed only after teardown and pool return succeed; if TearDown throws, the mapping
            // stays.
            displayedObjectsByMapObject.Remove(mapObjectID);
        }

        public bool TryGetAttachedObject(IMapObject mapObject, out GameObject attachedObject)
        {
            return displayedObjectsByMapObject.TryGetValue(mapObject.InstanceID, out attachedObject);
        }

        public bool TryGetAttachedObject(long mapObjectID, out GameObject attachedObject)
        {
            return displayedObjectsByMapObject.TryGetValue(mapObjectID, out attachedObject);
        }

        /// <summary>
        /// Used as both the asset name and its bundle ID by LoadFallbackPrefabDeferred.
        /// </summary>
        protected const string FALLBACK_PREFAB = "poi_disabled_Single_1x1_pf";

        private void Init()
        {
            Log = LogManager.GetLogger(GetType());
            objectPool = new GameObjectPool(GetPoolingParent());
            assetCache = new AssetCache<GameObject>();
            prefabs = new Dictionary<DataID, GameObject>();
            displayedObjectsByMapObject = new Dictionary<long, GameObject>();
            // Started last, once the dictionaries it fills exist.
            loadingPromise = LoadInitialObjects();
        }

        private IPromise LoadInitialObjects()
        {
            var promises = new List<IPromise>();

            // All prefabs load concurrently and are combined with WhenAll. A repeated ID makes the
            // Dictionary.Add in InitPoolForObject throw.
            foreach (var currentPrefab in GetAllPrefabIDs())
            {
                var pending = LoadPrefabDeferred(currentPrefab)
                    .Then(Scheduler, (prefab) =>
                {
                    InitPoolForObject(currentPrefab, prefab);
                });
                promises.Add(pending);
            }

            // A failure is logged and rethrown. Because Attach chains from this promise, the
            // rejection reaches attaches waiting on it.
            return Deferred.WhenAll(promises)
                .Catch((exception) =>
                {
                    Log.Error(exception.ToString());
                    throw exception;
                });
        }

        private void InitPoolForObject(DataID prefabID, GameObject prefab)
        {
            prefabs.Add(prefabID, prefab);
        }

        private IPromise<GameObject> LoadPrefabDeferred(DataID objectID)
        {
            // A prefab missing from the bundles is replaced by the fallback, which is still
            // registered under the requested ID, so later lookups for that ID succeed.
            if (AssetBundleUtils.HasAsset(objectID.Name))
            {
                return assetCache.LoadAssetDeferred(objectID.Name, GetBundleID(objectID));
            }

            Log.Error("No prefab {0} in bundle {1}, loading fallback", objectID.Name, GetBundleID(objectID));
            return LoadFallbackPrefabDeferred();
        }

        protected virtual IPromise<GameObject> LoadFallbackPrefabDeferred()
        {
            return assetCache.LoadAssetDeferred(FALLBACK_PREFAB, FALLBACK_PREFAB);
        }

        private void DetachObject(GameObject attachedObject)
        {
            TearDown(attachedObject);

            objectPool.ReturnObject(attachedObject);
        }

        private GameObject GetWorldUICanvas()
        {
            // Throws if the service is not registered, and throws explicitly if it holds no owner.
            var mapUIOwner = ServiceProvider.Current.GetRequiredService<IValueOwner<CombatMapWorldUIOwner>>();
            var worldUIOwner = mapUIOwner.Value;
            if (null == worldUIOwner)
            {
                throw new System.NullReferenceException("Error: no combat map world UI owner registered.");
            }

            return worldUIOwner.WorldUICanvas;
        }

        private IPromise<GameObject> GetPrefab(DataID prefabID)
        {
            // Throwing inside the deferred turns a missing prefab into a rejected promise, which
            // Attach's Catch then handles.
            return Deferred.Start(Scheduler, delegate
            {
                GameObject prefab;
                if (!prefabs.TryGetValue(prefabID, out prefab))
                {
                    throw new System.Exception("Error: no prefab in pool with ID " + prefabID);
                }
                return prefab;
            });
        }
    }
}
