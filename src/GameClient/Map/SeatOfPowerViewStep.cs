/*
 * Map render step that, during setup, adds or reuses a SeatsOfPowerView on the loaded Seat of
 * Power object and initializes it with the map object. Pre-teardown and immediate teardown do no
 * work, and every path returns an already-successful promise.
 */
using System;
using GameShared.Map;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// Places a Seat of Power View on an SoP node
    /// </summary>
    public class SeatOfPowerViewStep : IMapObjectRenderStep
    {
        #region IMapObjectRenderStep Implementation
        public IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject)
        {
            return Promise.Success;
        }

        public IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate)
        {
            // If the object is no longer valid, no view is attached, but success is still returned
            // so the render sequence is not failed.
            if (!stillValidDelegate())
            {
                return Promise.Success;
            }

            // GetOrAddComponent reuses a view already on the object, and Init then refreshes it
            // for the current map object.
            SeatsOfPower.SeatsOfPowerView view = loadedObject.GetOrAddComponent<SeatsOfPower.SeatsOfPowerView>();
            view.Init(mapObject);

            return Promise.Success;
        }

        public void TearDownImmediate(IMapObject mapObject, GameObject loadedObject)
        {
            //Do nothing
        }
        #endregion
    }
}
