using GameShared.Map;
using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// A set-up step of a map object's visual that completes at once.
    /// </summary>
    public interface IInstantMapObjectRenderStep
    {
        void SetUp(IMapObject mapObject, GameObject loadedObject);

        void TearDown(IMapObject mapObject, GameObject loadedObject);
    }
}
