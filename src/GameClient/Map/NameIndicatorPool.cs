/*
 * Provides name-indicator prefabs, all from the Map bundle, to the attached-object pool. Every
 * distinct non-Invalid NameIndicatorPrefab in the metadata table forms the full set. A single
 * object's prefab is found through its metadata by type ID, or else by the type ID taken as a
 * prefab name. SetUp binds a pooled instance through its NameIndicatorView, and TearDown unbinds
 * it.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;

    using System.Collections.Generic;

    using UnityEngine;

    public class NameIndicatorPool : MapObjectAttachedObjectPool
    {
        #region Private

        private const string NAME_INDICATOR_BUNDLE = "Map";

        #endregion

        public NameIndicatorPool()
        {
        }

        #region Protected

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            // Duplicates across metadata entries collapse to one ID in the set.
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            MapObjectMetadataTable mapObjectMedatataTable = StaticDataProvider.Get<MapObjectMetadataTable>();

            foreach (MapObjectMetadata mapObjectMetadata in mapObjectMedatataTable.Values)
            {
                if (DataID.Invalid != mapObjectMetadata.NameIndicatorPrefab)
                {
                    allPrefabIDs.Add(mapObjectMetadata.NameIndicatorPrefab);
                }
            }

            return allPrefabIDs;
        }

        protected override string GetBundleID(DataID objectID)
        {
            return NAME_INDICATOR_BUNDLE;
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            MapObjectMetadataTable mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();
            MapObjectMetadata mapObjectMetadata;
            if (!mapObjectMetadataTable.TryGet(mapObject.TypeID, out mapObjectMetadata))
            {
                // Fallback for when the type ID is not a key; an exception is raised only if this
                // lookup also finds nothing.
                mapObjectMetadata = mapObjectMetadataTable.GetByPrefabName(mapObject.TypeID);
                if (mapObjectMetadata == null)
                {
                    throw new System.NullReferenceException($"Error: No MapObjectMedatata table entry found for: {mapObject.TypeID}");
                }
            }

            // Types without a name indicator return DataID.Invalid.
            return mapObjectMetadata.NameIndicatorPrefab;
        }

        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            NameIndicatorView view = attachedObject.GetComponent<NameIndicatorView>();
            view.Attach(mapObject, displayedObject);
        }

        protected override void TearDown(GameObject attachedObject)
        {
            NameIndicatorView view = attachedObject.GetComponent<NameIndicatorView>();
            // A missing view is logged together with the object, and tear-down stops there instead
            // of throwing.
            if (view == null)
            {
                Log.Error(
                    "Attempting to tear down gameobject {0} but failed to find Name Indicator View Component.",
                    attachedObject);
                return;
            }

            view.Detach();
        }

        #endregion
    }
}
