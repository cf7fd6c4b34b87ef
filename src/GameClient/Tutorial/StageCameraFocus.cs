using System;
using System.Globalization;

using Turbine.Logging;

using UnityEngine;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Moves the camera to focus on a specific point at the provided zoom level.
    /// </summary>
    class StageCameraFocus : GameShared.ITutorialActionLogic
    {
        public void Run(string[] parameters, Action finish)
        {
            // The parameters are the world x and z as floats. They are parsed with the invariant
            // culture, so a decimal point is expected regardless of the client locale.
            float x = float.Parse(parameters[0], CultureInfo.InvariantCulture);
            float z = float.Parse(parameters[1], CultureInfo.InvariantCulture);

            GameCameraDirector director = (GameCameraDirector)CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            // The focus point is on the ground plane (y = 0). The stage finishes only when the
            // camera animation calls back.
            director.AnimationControl.FocusPoint(new Vector3(x, 0f, z), 1f, true, () =>
            {
                finish();
            });
        }
    }
}
