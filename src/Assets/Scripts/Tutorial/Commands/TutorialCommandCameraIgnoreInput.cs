using Assets.Scripts.Tutorial;
using GameClient;

namespace Assets.Scripts.Tutorial.Commands
{
    /// <summary>
    /// This class handles locking/unlocking the camera input chunk that gets registered
    /// for the tutorial at the beginning while the player is unable to do anything. It is currently
    /// set up to lock on the beginning of the tutorial, and unlock when the Camera control begins.
    /// </summary>
    public class TutorialCommandCameraIgnoreInput : TutorialCommandBase
    {
        public static readonly string INPUT_IGNORE_TYPE = "Tutorial";

        public TutorialCommandCameraIgnoreInput()
            : base()
        {
        }

        protected override void OnEnterStage()
        {
            // EnabledState true locks camera input under the "Tutorial" key and false unlocks it.
            // The lock and the unlock must use the same key to pair up.
            if (stage.EnabledState)
            {
                CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().LockCameraControl(INPUT_IGNORE_TYPE, true);
            }
            else
            {
                CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().LockCameraControl(INPUT_IGNORE_TYPE, false);
            }

            // Finishes at once; the lock outlives this command until a later stage releases it.
            this.Finish();
        }
    }
}
