/*
 * Locks or unlocks player control of the active game camera under a fixed tutorial reason,
 * following the boolean in parameters[0], and finishes at once. Locking registers this stage as a
 * dependency and unlocking deregisters it, so the registration follows whether the lock is held.
 * Cleanup asks for the lock to be released whatever its state.
 */
using System;
using GameShared.ClientLogic;
using UnityEngine;

namespace GameClient
{
    internal class StageCameraLock : IClientActionLogic
    {
        private const string TutorialCameraLockReason = "TUTORIAL_CAMERA_LOCK";

        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            var shouldLock = bool.Parse(parameters[0]);

            if (shouldLock)
            {
                dependencyRegistration.RegisterDependency(this);
            }
            else
            {
                dependencyRegistration.DeregisterDependency(this);
            }

            var gameCam = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            gameCam.LockCameraControl(TutorialCameraLockReason, shouldLock);

            finish();
        }

        public void Cleanup(Action finish)
        {
            var gameCam = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            gameCam.LockCameraControl(TutorialCameraLockReason, false);

            finish();
        }
    }
}
