using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;

namespace GameClient.Map
{
    /// <summary>
    /// This VfxPool subclass manages a pool of allegiance shield objects.
    /// It will request creation of items from it's parent VfxPool's static
    /// data prefab id to gameobject instance dictionary as well as requesting
    /// destruction of those items from the respective bundles the prefabs are in.
    /// </summary>
    public class AllegianceShieldVfxPool : VfxPool
    {
        /// <summary>
        /// Constant reference to the bundle that we can find the Allegiance shield VFX .prefab in.
        /// </summary>
        private const string SHIELD_VFX_BUNDLE = "map";

        /// <summary>
        /// Overridden from the parent VfxPool, which is abstract.
        /// This will look up and return the string name of the bundle that can load
        /// this objects prefab.
        /// </summary>
        /// <param name="objectID">The data id of the prefab object.</param>
        protected override string GetBundleID(DataID objectID)
        {
            // Every shield prefab comes from the same bundle, whatever the ID.
            return SHIELD_VFX_BUNDLE;
        }

        /// <summary>
        /// Overridden from the parent VfxPool, which is abstract.
        /// This will query for all prefabs referenced in the map object metadata.
        /// </summary>
        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            // A set removes duplicates when several map objects share one shield prefab.
            HashSet<DataID> prefabIDs = new HashSet<DataID>();
            MapObjectMetadataTable mapTable = StaticDataProvider.Get<MapObjectMetadataTable>();
            foreach (MapObjectMetadata mapObject in mapTable.Values)
            {
                // Objects without a shield use DataID.Invalid and are left out.
                if (mapObject.AllegianceShieldPrefab != DataID.Invalid)
                {
                    prefabIDs.Add(mapObject.AllegianceShieldPrefab);
                }
            }
            return prefabIDs;
        }

        /// <summary>
        /// Overridden from the parent VfxPool, which is abstract.
        /// Queries the MapObjectMetadataTable to find the proper
        /// map object by name or prefab id. It will then return a
        /// the proper data id for the max object provided.
        /// </summary>
        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            MapObjectMetadataTable table = StaticDataProvider.Get<MapObjectMetadataTable>();
            MapObjectMetadata data;
            if (!table.TryGet(mapObject.TypeID, out data))
            {
                // This is a temp fix for when the old monsters messing data is stored on map, it stores
                // the prefab name in the mapObject typeID, so we need to convert it back to the datatable int
                data = table.GetByPrefabName(mapObject.TypeID);

                // Some monster VFX's we do not have mapped with the server data, so pointing out what monster does not have this data.
                if (data == null)
                {
                    // Throws instead of returning Invalid, so a map object with no metadata under
                    // either lookup fails loudly.
                    throw new NullReferenceException(String.Format("Error: No MapObjectMedatata table entry found for: {0}", mapObject.TypeID));
                }
            }

            return data.AllegianceShieldPrefab;
        }
    }
}
