/*
 * Turns a pawn toward one of two fixed facing targets chosen by its instance ID. Set-up fails when
 * the loaded object has no PawnsPoseManager, and tear-down does nothing.
 */
using System;
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class SetPawnOrientationStep : IMapObjectRenderStep {
        private static readonly Vector3 OrientationA = new Vector3(-1, 0, -1);
        private static readonly Vector3 OrientationB = new Vector3(1, 0, -1);
        public SetPawnOrientationStep() {
        }

        public IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject) {
            return Promise.Success;
        }

        public IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate) {
            if(!stillValidDelegate()) {
                return Promise.Success;
            }
            PawnsPoseManager pawnPoseManager = loadedObject.GetComponent<PawnsPoseManager>();
            if(null == pawnPoseManager) {
                // The missing component is reported as a failed promise rather than a thrown
                // exception.
                return Promise.FromException(new NullReferenceException(string.Format("Error: no pose manager found on pawn for {0}",
                    mapObject)));
            }
            // Even IDs face (-1, 0, -1) and all others face (1, 0, -1). ID 7 gives 7 % 2 = 1 and
            // so OrientationB; a negative odd ID gives -1 in C#, so it also gets OrientationB.
            pawnPoseManager.Target = (mapObject.InstanceID % 2 == 0) ? OrientationA : OrientationB;
            return Promise.Success;
        }

        public void TearDownImmediate(IMapObject mapObject, GameObject loadedObject) {
        }
    }
}
