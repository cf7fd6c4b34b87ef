/*
 * Places a loaded object synchronously at the map object's extents at a fixed height of zero, with
 * no terrain lookup; tear-down leaves the object where it is.
 */
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class MatchWorldPositionStep : IInstantMapObjectRenderStep {
        private const float BASE_HEIGHT = 0f;
        public MatchWorldPositionStep() {

        }

        public void SetUp(IMapObject mapObject, GameObject loadedObject) {
            loadedObject.transform.position =
                new Vector3(mapObject.Extents.X, BASE_HEIGHT, mapObject.Extents.Y);
        }

        public void TearDown(IMapObject mapObject, GameObject loadedObject) { }
    }
}
