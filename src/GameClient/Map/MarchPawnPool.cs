/*
 * Chooses and places marker prefabs for marches on the map, drawing every candidate from the map
 * marker table and the GeneratedMapMarkers bundle. For one map object, the march is found in the
 * march cache by instance ID and its marker definition is resolved to a marker entry, with the
 * table's default marker used when that definition has no entry. SetUp parents the instance under
 * the displayed object, and TearDown moves it back under a pooling parent found by name beneath
 * the map presenter.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;
    using Turbine.Threading.Deferrable;
    using System.Collections.Generic;
    using Turbine;
    using UnityEngine;

    public class MarchPawnPool : MapObjectAttachedObjectPool
    {
        #region Private

        /// <summary>
        /// Services and the marker table are fetched at construction, so they must already be
        /// available when the pool is created.
        /// </summary>
        public MarchPawnPool() {
            this.dataIDService = DataIDService.Current;
            this.marchCache = ServiceProvider.Current.GetRequiredService<MarchMapObjectCache>();
            this.markerTable = StaticDataProvider.Get<MapMarkerTable>();
        }

        private string PoolingParentName { get { return MarchRenderer.POOLING_PARENT_NAME; } }

        #endregion

        #region Protected

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            MapMarkerTable mapMarkerTable = StaticDataProvider.Get<MapMarkerTable>();
            foreach (MapMarker marker in mapMarkerTable.Values)
            {
                // No entries are skipped here; each marker's prefab name becomes a DataID, and the
                // set merges markers that share a prefab.
                allPrefabIDs.Add(DataID.GetOrCreate(marker.Prefab));
            }

            return allPrefabIDs;
        }

        protected override string GetBundleID(DataID objectID)
        {
            return "GeneratedMapMarkers";
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            MarchMapObject marchObject;
            if (!this.marchCache.TryGetMarch(mapObject.InstanceID, out marchObject)) {
                Log.Error("Error: No march found with ID: {0}", mapObject.InstanceID);
                // A map object with no cached march logs an error and yields DataID.Invalid rather
                // than throwing.
                return DataID.Invalid;
            }

            MapMarker marker;
            DataID markerID = this.dataIDService.GetDataIDByID(marchObject.MarchData.marchMarkerDef);
            if (!this.markerTable.TryGet(markerID, out marker)) {
                marker = this.markerTable.GetDefaultMapMarker();
            }

            return DataID.GetOrCreate(marker.Prefab);
        }

        protected override IPromise<GameObject> LoadFallbackPrefabDeferred() {
            try {
                // On any failure, including a missing fallback entry, the error is logged and the
                // base class fallback is used.
                MapMarker fallbackMarkerEntry = StaticDataProvider.Get<MapMarkerTable>().Get((long)ReservedDataID.FallbackMapMarker);
                return this.assetCache.LoadAssetDeferred(fallbackMarkerEntry.Prefab, fallbackMarkerEntry.Prefab);
            }
            catch (System.Exception e) {
                Log.Error("Failed to load fallback prefab {0}\n{1}", ReservedDataID.FallbackMapMarker.Name, e);
                return base.LoadFallbackPrefabDeferred();
            }
        }

        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            // worldPositionStays false keeps the prefab's local placement relative to the
            // displayed object.
            attachedObject.transform.SetParent(displayedObject.transform, false);
        }

        protected override void TearDown(GameObject attachedObject)
        {
            GameObject parentObject = this.GetPoolingParent();
            Transform parentTransform = null != parentObject ? parentObject.transform : null;
            // If no pooling parent is found, the instance is moved to the scene root.
            attachedObject.transform.SetParent(parentTransform, false);
        }

        protected override GameObject GetPoolingParent() {
            // The transform is cached once found; while it is missing, the named lookup repeats on
            // each call.
            if (null == this.parentTransform) {
                this.parentTransform = MapPresenter.Current.transform.FindChild(this.PoolingParentName);
            }
            return this.parentTransform != null ? this.parentTransform.gameObject : null;
        }

        #endregion

        #region Members

        DataIDService dataIDService;
        MarchMapObjectCache marchCache;
        MapMarkerTable markerTable;
        Transform parentTransform;

        #endregion
    }
}
