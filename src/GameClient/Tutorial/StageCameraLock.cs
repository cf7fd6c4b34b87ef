/*
 * Tutorial stage that locks or unlocks the active game camera's controls by parameters[0] parsed
 * as a bool, then finishes at once.
 */
using System;

using UnityEngine;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Locks the camera controls on / off. 
    /// </summary>
    class StageCameraLock : GameShared.ITutorialActionLogic
    {
        /// <summary>
        /// The same reason string is passed for both locking and unlocking.
        /// </summary>
        private const string TutorialCameraLockReason = "TUTORIAL_CAMERA_LOCK";

        public void Run(string[] parameters, Action finish)
        {
            GameCameraDirector director = (GameCameraDirector)CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();

            director.LockCameraControl(TutorialCameraLockReason, bool.Parse(parameters[0]));

            finish();
        }
    }
}
