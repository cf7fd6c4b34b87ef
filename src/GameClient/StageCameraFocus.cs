/*
 * Moves the active game camera to focus on the ground point (x, 0, z) parsed from parameters[0]
 * and parameters[1]. The stage finishes only when the focus animation's callback fires, and
 * cleanup has nothing to undo.
 */
using System;
using GameShared.ClientLogic;
using UnityEngine;

namespace GameClient
{
    internal class StageCameraFocus : IClientActionLogic
    {
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // The invariant culture makes "12.5" parse the same way on every locale.
            var x = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture);
            var z = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture);

            var gameCam = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            gameCam.AnimationControl.FocusPoint(
                new Vector3(x, 0, z),
                1.0f,
                true,
                delegate()
                {
                    finish();
                });
        }

        public void Cleanup(Action finish)
        {
            finish();
        }

    }
}
