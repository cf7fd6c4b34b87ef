/*
 * Lifts a loaded object onto the terrain. SetUp gets a height that MapRenderUtils computes from
 * the object's extents and the combat map's terrain layer, then places the object at that height.
 * Tear-down needs nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class GetTerrainHeightStep : IMapObjectRenderStep {
        private IMapLayer terrainLayer;
        private IUnityTaskScheduler unityScheduler;

        public GetTerrainHeightStep() {
            // Both services are resolved once, at construction, so the step must be built after
            // they are registered.
            unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            CombatMapModel combatMapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();

            var layeredMap = combatMapModel.LayeredMap;
            terrainLayer = layeredMap.GetLayer(MapLayerType.Terrain);
        }

        public IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate) {
            if(!stillValidDelegate()) {
                return Promise.Success;
            }

            MapRect extents = mapObject.Extents;
            List<IMapObject> overlappingObjects = new List<IMapObject>();

            // The height arrives asynchronously, so validity is checked again in the continuation.
            // The continuation is run through unityScheduler because Unity transforms must be
            // changed on the main thread.
            return MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(
                                    extents,
                                    terrainLayer,
                                    overlappingObjects).
                Then(unityScheduler, (float height) => {

                    if(!stillValidDelegate()) {
                        return;
                    }
                    // Map X becomes world x and map Y becomes world z: extents (10, 20) with
                    // height 3.5 give position (10, 3.5, 20).
                    loadedObject.transform.position = new Vector3(extents.X, height, extents.Y);
                });
        }

        public IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject) {
            return Promise.Success;
        }

        public void TearDownImmediate(IMapObject mapObject, GameObject loadedObject) {
            // nothing to do
        }
    }
}
