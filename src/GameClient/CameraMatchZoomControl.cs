/*
 * Keeps this camera's zoom equal to another director's zoom control. It subscribes in Start to
 * that director's animation update and complete delegates and to its zoom event, and copies the
 * zoom on each notification. OnDestroy removes those subscriptions.
 */
using UnityEngine;

namespace GameClient
{
	public class CameraMatchZoomControl : AbstractCameraControl
	{
		private CameraZoomer zoomer = new CameraZoomer ();

		[SerializeField]
		protected GameCameraDirector targetCamera;

		private float previousZoom;


		protected override void Awake ()
		{
			base.Awake ();

			zoomer.Initialize (ActiveCamera);
		}
		
		protected void Start ()
		{
			targetCamera.AnimationControl.OnAnimUpdate += AnimationControl_OnAnimUpdate;
			targetCamera.AnimationControl.OnAnimComplete += AnimationControl_OnAnimUpdate;
			targetCamera.ZoomControl.OnCameraZoom += ZoomControl_OnCameraZoom;
		}
		
		protected void OnDestroy ()
		{
			// Skips unsubscribing when no target was assigned or when the application is not
			// playing.
			if (!Application.isPlaying || targetCamera == null) {
				return;
			}

			targetCamera.AnimationControl.OnAnimUpdate -= AnimationControl_OnAnimUpdate;
			targetCamera.AnimationControl.OnAnimComplete -= AnimationControl_OnAnimUpdate;
			targetCamera.ZoomControl.OnCameraZoom -= ZoomControl_OnCameraZoom;
		}

		protected void AnimationControl_OnAnimUpdate()
		{
			UpdateZoomLevel ();
		}
		
		protected void ZoomControl_OnCameraZoom(float delta)
		{
			UpdateZoomLevel ();
		}

		protected void UpdateZoomLevel()
		{
			// Writes only when the value differs from the last copy. Because previousZoom starts
			// at 0, the first nonzero zoom is always copied.
			if (previousZoom != targetCamera.ZoomControl.CurrentZoom) {
				zoomer.CurrentZoom = previousZoom = targetCamera.ZoomControl.CurrentZoom;
			}
		}
	}
}
