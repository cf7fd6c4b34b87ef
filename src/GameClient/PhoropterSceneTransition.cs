/*
 * Saves and restores game camera zoom and position, and changes the zoom of the city, combat-map
 * or kingdom camera by a relative amount. The city and kingdom changes also move the camera to
 * positions set in the Inspector. StoreCameraPosition must run before either restore; otherwise
 * the restore uses zoom 0 and the origin.
 */
using UnityEngine;
using UnityEngine.UI;
using Turbine.Logging;
using GameShared;
using Turbine.Assets;
using Turbine;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.Diagnostics;
using GameClient;
using UnityEngine.SceneManagement;

namespace GameClient
{
public class PhoropterSceneTransition : MonoBehaviour
{
	/// <summary>
	/// Zoom captured by StoreCameraPosition; both restore methods read it.
	/// </summary>
	public float mySize = 0.0f;
	public Vector3 myPosition;
	public float cityCameraZoomPositionX;
	public float cityCameraZoomPositionZ;
	public float kingdomCameraZoomPositionX;
	public float kingdomCameraZoomPositionY;
	public float kingdomCameraZoomPositionZ;
	/// <summary>
	/// Scratch value, rebuilt before each move.
	/// </summary>
	private Vector3 cameraZoomPos;

	public void StoreCameraPosition()
	{
		GameCameraDirector gameCamera = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector> ();
		mySize = gameCamera.ZoomControl.CurrentZoom;
		myPosition = gameCamera.TranslationControl.Position;
	}

	GameCameraDirector GetCamera(eGameMode gameMode)
	{
		return CameraCollectionService.Current.GetCamera<GameCameraDirector>(gameMode);
	}

	/// <summary>
	/// The change is relative: a current zoom of 10 with diff -2 gives 8. The move target pairs a
	/// fixed height of 100 with the Inspector X and Z values.
	/// </summary>
	public void ChangeCityCameraZoom(float diff)
	{
		GameCameraDirector gameCamera = GetCamera(eGameMode.City);
		gameCamera.ZoomControl.SetZoom (gameCamera.ZoomControl.CurrentZoom + diff);
		cameraZoomPos = new Vector3 (cityCameraZoomPositionX, 100, cityCameraZoomPositionZ);
		gameCamera.TranslationControl.MoveTo (cameraZoomPos);
	}

	/// <summary>
	/// Changes zoom only; the combat camera is not moved.
	/// </summary>
	public void ChangeCombatCameraZoom(float diff)
	{
		GameCameraDirector gameCamera = GetCamera(eGameMode.CombatMap);
		gameCamera.ZoomControl.SetZoom (gameCamera.ZoomControl.CurrentZoom + diff);
	}

	public void ChangeKingdomCameraZoom(float diff)
	{
		GameCameraDirector gameCamera = GetCamera(eGameMode.Kingdom);
		gameCamera.ZoomControl.SetZoom (gameCamera.ZoomControl.CurrentZoom + diff);
		cameraZoomPos = new Vector3 (kingdomCameraZoomPositionX, kingdomCameraZoomPositionY, kingdomCameraZoomPositionZ);
		gameCamera.TranslationControl.MoveTo (cameraZoomPos);
	}

	/// <summary>
	/// Restores only the stored zoom; the position comes from the kingdom fields, not from the
	/// stored position.
	/// </summary>
	public void RestoreKingdomCameraPosition()
	{
		GameCameraDirector gameCamera = GetCamera(eGameMode.Kingdom);
		gameCamera.ZoomControl.SetZoom (mySize);
		cameraZoomPos = new Vector3 (kingdomCameraZoomPositionX, kingdomCameraZoomPositionY, kingdomCameraZoomPositionZ);
		gameCamera.TranslationControl.MoveTo (cameraZoomPos);
	}

	/// <summary>
	/// Applies to whichever camera is active now, which may not be the one that was stored.
	/// </summary>
	public void RestoreCameraPosition()
	{
		GameCameraDirector gameCamera = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector> ();
		gameCamera.ZoomControl.SetZoom (mySize);
		gameCamera.TranslationControl.MoveTo (myPosition);
	}
}
}
