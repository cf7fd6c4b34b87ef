/*
 * Provides level-indicator prefabs to the attached-object pool, all from the Map bundle. The full
 * set is the distinct non-Invalid LevelIndicatorPrefab values in the metadata table. One object's
 * prefab comes from its metadata, found by type ID or, failing that, by the type ID read as a
 * prefab name. Each pooled instance is bound to and released from the displayed object through its
 * LevelIndicatorView.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;

    using System.Collections.Generic;

    using UnityEngine;
  
    public class LevelIndicatorPool : MapObjectAttachedObjectPool
    {
        #region Private

        private const string LEVEL_INDICATOR_BUNDLE = "Map";

        #endregion

        public LevelIndicatorPool()
        {
        }

        #region Protected

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            // The set collapses shared prefabs to one ID, and Invalid entries are skipped, so
            // types without an indicator add nothing.
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            MapObjectMetadataTable mapObjectMedatataTable = StaticDataProvider.Get<MapObjectMetadataTable>();

            foreach (MapObjectMetadata mapObjectMetadata in mapObjectMedatataTable.Values)
            {
                if (DataID.Invalid != mapObjectMetadata.LevelIndicatorPrefab)
                {
                    allPrefabIDs.Add(mapObjectMetadata.LevelIndicatorPrefab);
                }
            }

            return allPrefabIDs;
        }

        protected override string GetBundleID(DataID objectID)
        {
            return LEVEL_INDICATOR_BUNDLE;
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            MapObjectMetadataTable mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();
            MapObjectMetadata mapObjectMetadata;
            // The direct key lookup comes first; the prefab-name lookup is only a fallback.
            if (!mapObjectMetadataTable.TryGet(mapObject.TypeID, out mapObjectMetadata))
            {
                mapObjectMetadata = mapObjectMetadataTable.GetByPrefabName(mapObject.TypeID);
                if (mapObjectMetadata == null)
                {
                    throw new System.NullReferenceException($"Error: No MapObjectMedatata table entry found for: {mapObject.TypeID}");
                }
            }

            // An entry with no level indicator yields DataID.Invalid here.
            return mapObjectMetadata.LevelIndicatorPrefab;
        }

        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            LevelIndicatorView view = attachedObject.GetComponent<LevelIndicatorView>();
            view.Attach(mapObject, displayedObject);
        }

        protected override void TearDown(GameObject attachedObject)
        {
            LevelIndicatorView view = attachedObject.GetComponent<LevelIndicatorView>();
            view.Detach();
        }

        #endregion
    }
}
