/*
 * Scales this transform's x and y to follow the city camera's zoom, so the building action strip
 * keeps a suitable on-screen size. The scale is recomputed at Start, on every enable and on each
 * zoom event, and the zoom handler is removed in OnDestroy.
 */
using UnityEngine;

namespace GameClient
{
	public class CityBuildingActionButtonBoxScale : MonoBehaviour
	{
		private GameCameraDirector cameraDirector;
		
		private float camScale;
		
		//A float that changes the size of the building UI box on-screen. Larger number = smaller UI strip.
		[Tooltip("A float that changes the size of the building UI box on-screen. Larger number = smaller UI strip.")]
		[SerializeField] float cameraScaleFactor = 10F;
		
		[SerializeField] float minScale = 0.5F;
		
		[SerializeField] float maxScale = 1;
		
		private Vector3 localScale;
		
		private void Start()
		{
			// The original scale is kept so only x and y change and z stays as authored.
			localScale = transform.localScale;
			
			cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
			
			cameraDirector.ZoomControl.OnCameraZoom += OnZoom;
			
			RefreshScale();
		}
		
		private void OnEnable()
		{
			RefreshScale();
		}
		
		private void OnDestroy()
		{
			if(cameraDirector != null && cameraDirector.ZoomControl != null)
			{
				cameraDirector.ZoomControl.OnCameraZoom -= OnZoom;
			}
		}

		private void OnZoom(float delta)
		{
			RefreshScale();
		}
		
		private void RefreshScale()
		{
			// Unity calls OnEnable before Start, so the first call comes before the camera is
			// known and returns here.
			if(cameraDirector == null)
			{
				return;
			}
			
			// Scale is orthographicSize divided by the factor, times aspect; for example, 8 / 10 *
			// 1.5 = 1.2 is clamped to 1, and 2 / 10 * 1.5 = 0.3 is clamped to 0.5.
			camScale = cameraDirector.ActiveCamera.orthographicSize / cameraScaleFactor * cameraDirector.ActiveCamera.aspect;
			
			camScale = Mathf.Clamp(camScale,minScale,maxScale);
			
			localScale.x = camScale;
			localScale.y = camScale;
			transform.localScale = localScale;
		}
	}
}
