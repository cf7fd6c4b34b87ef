/*
 * Supplies banner-indicator prefabs for map objects to the attached-object pool, all from the Map
 * bundle. GetAllPrefabIDs gathers every distinct banner prefab named in the metadata table, and
 * GetPrefabIDForObject picks the one for a given object. SetUp and TearDown hand each pooled
 * instance to its BannerIndicatorView to attach it to, or detach it from, the displayed object.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;

    using System.Collections.Generic;

    using UnityEngine;

    public class BannerIndicatorPool : MapObjectAttachedObjectPool
    {
        #region Private

        private const string BANNER_INDICATOR_BUNDLE = "Map";

        #endregion

        public BannerIndicatorPool()
        {
        }

        #region Protected

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            // A set, so metadata entries sharing one banner prefab yield a single ID; entries
            // holding DataID.Invalid have no banner and are left out.
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            MapObjectMetadataTable mapObjectMedatataTable = StaticDataProvider.Get<MapObjectMetadataTable>();

            foreach (MapObjectMetadata mapObjectMetadata in mapObjectMedatataTable.Values)
            {
                if (DataID.Invalid != mapObjectMetadata.BannerIndicatorPrefab)
                {
                    allPrefabIDs.Add(mapObjectMetadata.BannerIndicatorPrefab);
                }
            }

            return allPrefabIDs;
        }

        protected override string GetBundleID(DataID objectID)
        {
            return BANNER_INDICATOR_BUNDLE;
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            MapObjectMetadataTable mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();
            MapObjectMetadata mapObjectMetadata;
            // When the type ID is not a metadata key it is retried as a prefab name; an exception
            // is thrown only if both lookups miss.
            if (!mapObjectMetadataTable.TryGet(mapObject.TypeID, out mapObjectMetadata))
            {
                mapObjectMetadata = mapObjectMetadataTable.GetByPrefabName(mapObject.TypeID);
                if (mapObjectMetadata == null)
                {
                    throw new System.NullReferenceException($"Error: No MapObjectMedatata table entry found for: {mapObject.TypeID}");
                }
            }

            // A type whose entry has no banner returns DataID.Invalid here.
            return mapObjectMetadata.BannerIndicatorPrefab;
        }

        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            BannerIndicatorView view = attachedObject.GetComponent<BannerIndicatorView>();
            view.Attach(mapObject, displayedObject);
        }

        protected override void TearDown(GameObject attachedObject)
        {
            BannerIndicatorView bannerIndicatorView = attachedObject.GetComponent<BannerIndicatorView>();
            // Unlike SetUp, a missing view is skipped here without any call.
            if (null != bannerIndicatorView)
            {
                bannerIndicatorView.Detach();
            }
        }

        #endregion
    }
}
