using System;
using GameShared.Map;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// One step of setting up a map object's loaded visual, which may take several frames; a
    /// step's set-up asks stillValidDelegate whether the object is still shown before it goes on.
    /// </summary>
    public interface IMapObjectRenderStep
    {
        IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate);

        IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject);

        void TearDownImmediate(IMapObject mapObject, GameObject loadedObject);
    }
}
