/*
 * Supplies resource-owner indicator prefabs to the attached-object pool from the Map bundle.
 * Unlike the other indicator pools, it reads the resources client data table rather than the map
 * object metadata. The full set is every distinct non-Invalid OwnerIndicatorPrefab in that table,
 * and an object's prefab comes from the entry keyed by its type ID. Pooled instances are attached
 * to and detached from the displayed object through ResourceOwnerIndicatorView.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Map;

    using System.Collections.Generic;

    using UnityEngine;

    public class ResourceOwnerIndicatorPool : MapObjectAttachedObjectPool
    {
        #region Private

        private const string RESOURCE_OWNER_INDICATOR_BUNDLE = "Map";

        #endregion

        public ResourceOwnerIndicatorPool()
        {
        }

        #region Protected

        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            HashSet<DataID> allPrefabIDs = new HashSet<DataID>();
            // Shared prefabs collapse to one ID in the set.
            ResourcesClientDataTable resourcesClientDataTable = StaticDataProvider.Get<ResourcesClientDataTable>();

            foreach (ResourceClientData resourceClientData in resourcesClientDataTable.Values)
            {
                if (DataID.Invalid != resourceClientData.OwnerIndicatorPrefab)
                {
                    allPrefabIDs.Add(resourceClientData.OwnerIndicatorPrefab);
                }
            }

            return allPrefabIDs;
        }

        protected override string GetBundleID(DataID objectID)
        {
            return RESOURCE_OWNER_INDICATOR_BUNDLE;
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            ResourcesClientDataTable resourcesClientDataTable = StaticDataProvider.Get<ResourcesClientDataTable>();
            ResourceClientData resourceClientData;
            // There is no prefab-name fallback here; a type ID missing from the table throws at
            // once.
            if (!resourcesClientDataTable.TryGet(mapObject.TypeID, out resourceClientData))
            {
                throw new System.NullReferenceException($"Error: No ResourcesClientDataTable entry found for: {mapObject.TypeID}");
            }

            // An entry with no owner indicator returns DataID.Invalid.
            return resourceClientData.OwnerIndicatorPrefab;
        }

        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            ResourceOwnerIndicatorView view = attachedObject.GetComponent<ResourceOwnerIndicatorView>();
            view.Attach(mapObject, displayedObject);
        }

        protected override void TearDown(GameObject attachedObject)
        {
            ResourceOwnerIndicatorView view = attachedObject.GetComponent<ResourceOwnerIndicatorView>();
            view.Detach();
        }

        #endregion
    }
}
