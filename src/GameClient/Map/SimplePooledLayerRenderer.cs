/*
 * Renders one pooled GameObject instance per map object and keeps the shown set in step with the
 * latest Render call. Each Render marks the objects it receives as in use, loads and attaches any
 * that are not yet shown, and removes every shown object it did not receive. Removal can wait on a
 * subclass-supplied promise; meanwhile the object sits in pendingRemoval and is revived if a later
 * Render asks for it again. Instances come from and go back to the base pool, and expired prefabs
 * and bundles are unloaded after each pass unless ShouldUnloadObjects is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    /// <summary>
    /// A pooled renderer for a map layer that can load an individual instance of an object for each MapObject that is given
    /// by Render. No two MapObjects will share a GameObject instance. Caching and pooling is accomplished by deriving from 
    /// PooledLayerRenderer.
    /// </summary>
    public abstract class SimplePooledLayerRenderer : PooledLayerRenderer
    {
        /// <summary>
        /// Combined promise of the latest Render; it stays null until the first Render, which
        /// IsIdle treats as idle.
        /// </summary>
        private IPromise allObjectsRenderPromise;
        /// <summary>
        /// Reused on every Render and cleared at its start; holds the load promises plus the unload
        /// promises of that pass.
        /// </summary>
        private List<IPromise> renderPromises = new List<IPromise>();
        private List<IPromise> unloadPromises = new List<IPromise>();
        /// <summary>
        /// Objects taken off screen whose PreRemovalDeferred promise has not settled yet; a key
        /// sits either here or in loadedObjects, never in both.
        /// </summary>
        private IDictionary<IMapObject, GameObject> pendingRemoval = new Dictionary<IMapObject, GameObject>();
        /// <summary>
        /// The objects accepted by ShouldRender during the current Render; every loaded object
        /// missing from it is removed.
        /// </summary>
        private HashSet<IMapObject> stillInUse = new HashSet<IMapObject>();
        /// <summary>
        /// Collects keys first because Remove changes loadedObjects, which cannot be altered while
        /// its keys are being enumerated.
        /// </summary>
        private IList<IMapObject> removeBuffer = new List<IMapObject>(100); 
        /// <summary>
        /// Objects that are shown now, mapped to their pooled instance.
        /// </summary>
        private IDictionary<IMapObject, GameObject> loadedObjects = new Dictionary<IMapObject, GameObject>();

        private IMapLayer terrainLayer;
        /// <summary>
        /// Reused buffer for terrain queries; each call to GetMaxTerrainHeightInAreaDeferred clears
        /// it.
        /// </summary>
        private IList<IMapObject> temporaryTileList;

        public SimplePooledLayerRenderer(int poolInitialSize, float poolGrowthFactor) : base(poolInitialSize,
            poolGrowthFactor)
        {
            Log = LogManager.GetLogger<SimplePooledLayerRenderer>();
        }

        /// <summary>
        /// Override this to disable the unloading process
        /// </summary>
        protected virtual bool ShouldUnloadObjects
        {
            get { return true; }
        }

        protected override void Awake()
        {
            base.Awake();
            // The CombatMapModel service must already be registered when Awake runs.
            var mapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
            var layeredMap = mapModel.LayeredMap;
            terrainLayer = layeredMap.GetLayer(MapLayerType.Terrain);
            temporaryTileList = new List<IMapObject>();
        }

        public override IPromise Render(IEnumerable<IMapObject> mapObjects)
        {
            return RenderObjects(mapObjects);
        }

        public override bool IsIdle()
        {
            return allObjectsRenderPromise == null || allObjectsRenderPromise.IsCompleted;
        }

        /// <summary>
        /// Specify the name of the prefab to load for the given map object.
        /// </summary>
        protected virtual string GetPrefabName(IMapObject mapObject)
        {
            return mapObject.TypeID.Name;
        }

        /// <summary>
        /// Specify the name of the asset bundle containing the specified map object
        /// </summary>
        protected virtual string GetBundleName(IMapObject mapObject)
        {
            return GetPrefabName(mapObject);
        }

        /// <summary>
        /// Whether or not the given map object should be rendered
        /// </summary>
        protected virtual bool ShouldRender(IMapObject mapObject)
        {
            return true;
        }


        protected abstract IPromise AttachLoadedObject(IMapObject mapObject, GameObject loadedObject);

        protected abstract void CleanUp(IMapObject mapObject, GameObject loadedObject);

        protected virtual void OnMapObjectRendered(IMapObject mapObject)
        {
        }

        /// <summary>
        /// Produces the condition that has to complete before the object is removed.
        /// </summary>
        protected virtual IPromise PreRemovalDeferred(IMapObject mapObject, GameObject loadedObject)
        {
            return Promise.Success;
        }

        /// <summary>
        /// When a remove gets cancelled, this is called.
        /// </summary>
        protected virtual IPromise OnCancelRemoval(IMapObject mapObject, GameObject loadedObject)
        {
            return Promise.Success;
        }

        private IPromise RenderObjects(IEnumerable<IMapObject> objectsToRender)
        {
            // Clearing both collections here means each Render stands alone: whatever this call
            // does not list gets removed.
            renderPromises.Clear();
            stillInUse.Clear();

            foreach (var mapObject in objectsToRender)
            {
                if (ShouldRender(mapObject))
                {
                    // The hook runs for every accepted object, including ones already shown.
                    OnMapObjectRendered(mapObject);
                    renderPromises.Add(LoadAndShow(mapObject));
                    stillInUse.Add(mapObject);
                }
            }

            // Removal runs only after all of this pass's loads have started, so stillInUse is
            // complete when it is checked.
            renderPromises.AddRange(UnloadUnusedObjects());
            allObjectsRenderPromise = Deferred.WhenAll(renderPromises)
                                              .Catch(ex => Log.Error(ex.ToString()));
            return allObjectsRenderPromise;
        }

        private IEnumerable<IPromise> UnloadUnusedObjects()
        {
            removeBuffer.Clear();

            // queue all no longer rendered to removal
            foreach (var obj in loadedObjects.Keys)
            {
                if (stillInUse.Contains(obj))
                {
                    continue;
                }

                removeBuffer.Add(obj);
            }

            // Each key here came from loadedObjects, which meets Remove's precondition.
            foreach (var obj in removeBuffer)
            {
                Remove(obj);
            }

            // unload any bundles and prefabs that haven't been used recently
            unloadPromises.Clear();

            // When this is false, expired prefabs and bundles stay loaded.
            if (ShouldUnloadObjects)
            {
                foreach (var expiredObject in GetExpired())
                {
                    unloadPromises.Add(UnloadPrefabAndBundleIfUnused(expiredObject.name));
                }
            }

            return unloadPromises;
        }

        private IPromise LoadAndShow(IMapObject mapObject)
        {
            // An object that is already shown gets no second instance.
            if (loadedObjects.ContainsKey(mapObject))
            {
                return Promise.Success;
            }

            GameObject pendingRemovalObject;
            if (pendingRemoval.TryGetValue(mapObject, out pendingRemovalObject))
            {
                // A revived object keeps its existing instance, which goes back into loadedObjects
                // and is attached again once OnCancelRemoval has settled.
                return CancelRemoval(mapObject, pendingRemovalObject)
                    .ThenWaitFor(() => { return AttachLoadedObject(mapObject, pendingRemovalObject); });
            }

            string prefabName = GetPrefabName(mapObject);
            string bundleName = GetBundleName(mapObject);

            return LoadPrefabDeferred(prefabName, bundleName)
                .ThenWaitFor((prefab) => ShowObject(mapObject, prefab));
        }

        private IPromise CancelRemoval(IMapObject mapObject, GameObject loadedObject)
        {
            pendingRemoval.Remove(mapObject);
            loadedObjects.Add(mapObject, loadedObject);
            return OnCancelRemoval(mapObject, loadedObject);
        }

        private IPromise ShowObject(IMapObject mapObject, GameObject prefab)
        {
            // now attach it
            return RequestObject(prefab)
                .ThenWaitFor((loadedObject) => CompleteShowObject(mapObject, loadedObject));
        }

        private IPromise CompleteShowObject(IMapObject mapObject, GameObject loadedObject)
        {
            // When two LoadAndShow calls for the object overlap, the later instance goes back to
            // the pool.
            if (loadedObjects.ContainsKey(mapObject) || pendingRemoval.ContainsKey(mapObject))
            {
                ReturnObject(loadedObject);
                return Promise.Success;
            }

            loadedObjects.Add(mapObject, loadedObject);

            return AttachLoadedObject(mapObject, loadedObject);
        }

        private void Remove(IMapObject mapObject)
        {
            IPromise removeCondition = null;
            try
            {
                // The indexer requires mapObject to be in loadedObjects. A throw from either the
                // lookup or the hook is caught below and leads to an immediate removal.
                removeCondition = PreRemovalDeferred(mapObject, loadedObjects[mapObject]);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to produce a remove condition for map object {0}. Exception: {1}", mapObject.TypeID.Name,
                    ex);
                RemoveImmediate(mapObject);
                return;
            }

            // A condition that is already complete, such as the default Promise.Success, skips the
            // pending stage.
            if (removeCondition.IsCompleted)
            {
                RemoveImmediate(mapObject);
                return;
            }

            pendingRemoval.Add(mapObject, loadedObjects[mapObject]);
            loadedObjects.Remove(mapObject);
            // The Catch only logs. The Always callback runs after success and after failure alike,
            // so the instance is released either way.
            removeCondition.Catch(ex => { Log.Error("Failed during pre-remove for map object {0}. Exception: {1}", mapObject.TypeID.Name, ex); })
                           .Always((ex) =>
                           {
                               // CancelRemoval has moved the object back into loadedObjects, so it
                               // is shown again and must be kept.
                               if (loadedObjects.ContainsKey(mapObject))
                               {
                                   // we've gotten back!
                                   return;
                               }

                               RemoveImmediate(mapObject);
                           });
        }

        private void RemoveImmediate(IMapObject mapObject)
        {
            GameObject loadedObject = null;

            // The object is looked for in both maps because callers reach this from the shown
            // state and from the pending state.
            if (loadedObjects.TryGetValue(mapObject, out loadedObject))
            {
                loadedObjects.Remove(mapObject);
            }
            else if (pendingRemoval.TryGetValue(mapObject, out loadedObject))
            {
                pendingRemoval.Remove(mapObject);
            }

            // CleanUp runs even when neither map held the object, and then gets a null instance.
            CleanUp(mapObject, loadedObject);

            // Only an instance that was actually found goes back to the pool.
            if (null != loadedObject)
            {
                ReturnObject(loadedObject);
            }
        }


        /// <summary>
        /// Get the maximum value of the terrain height tiles in the given area
        /// </summary>
        protected IPromise<float> GetMaxTerrainHeightInAreaDeferred(MapRect area)
        {
            // The buffer is shared by every call.
            temporaryTileList.Clear();
            return terrainLayer.GetObjectsInAreaDeferred(area, temporaryTileList)
                               .Then(objectsInArea => {
                                   // Starting at 0 means an empty area, or one with only negative
                                   // heights, yields 0; tile heights 1.5, 3 and 2 yield 3.
                                   float maxHeight = 0;
                                   float tileHeight = 0;
                                   foreach (var item in objectsInArea)
                                   {
                                       tileHeight = TerrainTileMetadataTable.GetTileHeight(item);
                                       if (tileHeight > maxHeight)
                                       {
                                           maxHeight = tileHeight;
                                       }
                                   }

                                   return maxHeight;
                               });
        }
    }
}
