/*
 * Pool of shield prefabs attached to Seat of Power map objects. The set of prefabs to load comes
 * from every SeatOfPowerTable entry, and all of them use one fixed bundle ID. To choose a shield
 * for a map object, the pool finds the object's node in MapSearchCache, then the shield prefab of
 * that node's type. An attached shield is moved to the displayed object's position and parented
 * under a named child of the map presenter.
 */
using GameShared;
using Turbine;
using Turbine.Logging;
using System.Collections.Generic;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared.Map;

namespace GameClient.Map
{
    public class SoPShieldPool : MapObjectAttachedObjectPool
    {
        private static ILogger logger;
        private MapSearchCache nodeCache;
        private Transform parentTransform;

        private const string POOLING_PARENT = "Poi Pool";

        public SoPShieldPool()
        {
            // The logger is static but assigned here, so each new pool instance reassigns it.
            logger = LogManager.GetLogger<SoPShieldPool>();
            nodeCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
        }

        #region Abstract Implementation
        protected override ICollection<DataID> GetAllPrefabIDs()
        {
            // The HashSet keeps one copy of a shield prefab that several seat types share.
            HashSet<DataID> prefabCollection = new HashSet<DataID>();
            SeatOfPowerTable seatOfPowerTable = StaticDataProvider.Get<SeatOfPowerTable>();
            foreach (SeatOfPowerMetadata meta in seatOfPowerTable.Values)
            {
                prefabCollection.Add(meta.ShieldPrefab);
            }
            return prefabCollection;
        }

        protected override string GetBundleID(DataID objectID)
        {
            // The bundle ID does not depend on objectID; every shield prefab comes from the same
            // bundle.
            return "GeneratedSoPShields";
        }

        protected override DataID GetPrefabIDForObject(IMapObject mapObject)
        {
            SeatOfPowerNode seatOfPowerNode;
            if(!nodeCache.TryGetSeatOfPower(mapObject.InstanceID, out seatOfPowerNode))
            {
                logger.Error("Trying to get a Seat of power but no node is available! ID: {0}", mapObject.InstanceID);
                // When the node is not in the cache, the error is logged and DataID.Invalid is
                // returned instead of a prefab.
                return DataID.Invalid;
            }
            SeatOfPowerTable seatOfPowerTable = StaticDataProvider.Get<SeatOfPowerTable>();
            SeatOfPowerMetadata sopMetaData = seatOfPowerTable.Get((long)seatOfPowerNode.TypeID);
            return sopMetaData.ShieldPrefab;
        }

        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            // Only the position is copied; the attached object's rotation and scale are left as
            // they were.
            attachedObject.transform.position = displayedObject.transform.position;
        }

        protected override void TearDown(GameObject attachedObject)
        {
            // Prefab CTRL + C, CTRL + V pooling so we call it empty
        }

        protected override GameObject GetPoolingParent()
        {
            // Unity's overloaded == also treats a destroyed Transform as null, so the lookup runs
            // again after destruction and on every call until the child is found.
            if (null == parentTransform)
            {
                parentTransform = MapPresenter.Current.transform.FindChild(POOLING_PARENT);
            }
            // Returns null when the map presenter has no child named by POOLING_PARENT.
            return parentTransform != null ? parentTransform.gameObject : null;
        }
        #endregion
    }
}
