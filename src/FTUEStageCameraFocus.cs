/*
 * Stage that makes the active game camera focus and zoom on a world position when entered.
 */
using UnityEngine;

using GameClient;
using GameShared;

[FTUEStage( FTUEStageType.CameraFocus )]
public class FTUEStageCameraFocus : FTUEStageBase
{
	private Vector3 target;

	protected override void OnEnterStage()
	{
		GameCameraDirector director = FTUEManager.Current.CameraCollection.GetActiveCamera();
		director.AnimationControl.FocusAndZoom( this.target, -1, -1, true );
	}
}
