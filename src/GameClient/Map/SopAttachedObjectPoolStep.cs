/*
 * Restricts attached-object handling to map objects whose type is in the seat-of-power table.
 * Other types get no attachment, and SetUp returns null for them instead of a promise; the
 * inherited tear-downs then find nothing attached.
 */
using System;
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class SopAttachedObjectPoolStep : AttachedObjectPoolStep {

        public SopAttachedObjectPoolStep(MapObjectAttachedObjectPool attachedObjectPool)
           : base(attachedObjectPool) { }

        public override IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate) {
            SeatOfPowerTable sopTable = StaticDataProvider.Get<SeatOfPowerTable>();
            SeatOfPowerMetadata sop;
            if(!sopTable.TryGet(mapObject.TypeID, out sop)) {
                return null;
            }
            return base.SetUp(mapObject, loadedObject, stillValidDelegate);
        }
    }
}
