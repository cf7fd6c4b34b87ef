/*
 * Points the active game camera at the position of the object tagged with the stage name, then
 * finishes at once without waiting for the camera to arrive. If no tagged object exists, the null
 * target throws and Begin marks the command Failed.
 */
using Assets.Scripts.Tutorial;
using GameClient;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Commands
{
	public class TutorialCommandCameraFocus : TutorialCommandBase
	{
		public TutorialCommandCameraFocus()
			: base()
		{	
		}

		protected override void OnEnterStage()
		{
			GameObject target = this.FindGameObjectWithTagMatchingStageName();

			var gameCamera = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
			gameCamera.AnimationControl.FocusAndZoom(target.transform.position, -1, -1);
			
			this.Finish();
		}
	}
}
