/*
 * Lists and picks on-fire effect prefabs for map objects for the effect pool, all from the map
 * bundle. GetAllPrefabIDs gathers each distinct OnFirePrefab other than DataID.Invalid from the
 * metadata table. GetPrefabIDForObject returns one object's OnFirePrefab, looked up by type ID or,
 * failing that, by treating the type ID as a prefab name.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;

    using System.Collections.Generic;

    public class FireVfxPool : VfxPool
    {
        #region Private

        private const string FIRE_VFX_BUNDLE = "map";

        #endregion

        public FireVfxPool()
        {
        }

        #region Protected

        protected override string GetBundleID(DataID objectID)
        {
            return FIRE_VFX_BUNDLE;
        }

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            MapObjectMetadataTable mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();

            // The HashSet drops duplicates when several types share one fire prefab.
            foreach (MapObjectMetadata mapObjectMetadata in mapObjectMetadataTable.Values)
            {
                if (mapObjectMetadata.OnFirePrefab != DataID.Invalid)
                {
                    allPrefabIDs.Add(mapObjectMetadata.OnFirePrefab);
                }
            }

            return allPrefabIDs;
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            MapObjectMetadataTable mapObjectMetdataTable = StaticDataProvider.Get<MapObjectMetadataTable>();
            MapObjectMetadata mapObjectMetadata;
            if (!mapObjectMetdataTable.TryGet(mapObject.TypeID, out mapObjectMetadata))
            {
                mapObjectMetadata = mapObjectMetdataTable.GetByPrefabName(mapObject.TypeID);
                if (mapObjectMetadata == null)
                {
                    // Thrown only when both lookups fail; a found entry with no fire effect
                    // returns DataID.Invalid instead.
                    throw new System.NullReferenceException($"Error: No MapObjectMedatata table entry found for: {mapObject.TypeID}");
                }
            }

            return mapObjectMetadata.OnFirePrefab;
        }

        #endregion
    }
}
