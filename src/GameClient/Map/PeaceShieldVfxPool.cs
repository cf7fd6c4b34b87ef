/*
 * Lists and selects peace-shield effect prefabs for the effect pool, all from the map bundle. The
 * full list holds each distinct PeaceShieldPrefab in the metadata table other than DataID.Invalid.
 * For a single object, its metadata entry is found by type ID, or else by the type ID read as a
 * prefab name, and that entry's PeaceShieldPrefab is returned.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;

    using System.Collections.Generic;

    public class PeaceShieldVfxPool : VfxPool
    {
        #region Private

        private const string SHIELD_VFX_BUNDLE = "map";

        #endregion

        public PeaceShieldVfxPool()
        {
        }

        #region Protected

        protected override string GetBundleID(DataID objectID)
        {
            return SHIELD_VFX_BUNDLE;
        }

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            MapObjectMetadataTable mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();

            foreach (MapObjectMetadata mapObjectMetadata in mapObjectMetadataTable.Values)
            {
                // Entries without a shield effect are left out of the list.
                if (mapObjectMetadata.PeaceShieldPrefab != DataID.Invalid)
                {
                    allPrefabIDs.Add(mapObjectMetadata.PeaceShieldPrefab);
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
                    // Both lookups failed; an existing entry without a shield instead returns
                    // DataID.Invalid below.
                    throw new System.NullReferenceException($"Error: No MapObjectMedatata table entry found for: {mapObject.TypeID}");
                }
            }

            return mapObjectMetadata.PeaceShieldPrefab;
        }

        #endregion
    }
}
