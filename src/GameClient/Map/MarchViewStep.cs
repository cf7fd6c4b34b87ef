/*
 * Binds a march map object to the MarchPathView on its loaded instance at set-up and clears that
 * binding at immediate tear-down; nothing is faded or waited on.
 */
using System;
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class MarchViewStep : IMapObjectRenderStep {
        public MarchViewStep() {
        }

        public IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject) {
            return Promise.Success;
        }

        public IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate) {
            if(!stillValidDelegate()) {
                return Promise.Success;
            }
            // The loaded object must carry a MarchPathView and the map object must be a
            // MarchMapObject; otherwise this throws instead of returning a failed promise.
            MarchPathView marchPathView = loadedObject.GetComponent<MarchPathView>();
            marchPathView.March = (MarchMapObject)mapObject;
            return Promise.Success;
        }

        public void TearDownImmediate(IMapObject mapObject, GameObject loadedObject) {
            if(null != loadedObject) {
                MarchPathView marchPathView = loadedObject.GetComponent<MarchPathView>();
                marchPathView.March = null;
            }
        }
    }
}
