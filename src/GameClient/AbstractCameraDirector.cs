/*
 * Base class for camera directors. Initialization runs once: it caches the Camera on this object,
 * registers with CameraCollectionService under GameMode, and fills the shared CameraControlData
 * with that camera and an input handler chosen by platform. Controls receive the same control data
 * through RegisterControl. RegisterControl initializes first, so it works whether it runs before
 * or after Awake. On destroy the director unregisters from the service.
 */
using GameClient;
using GameShared;
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine.Events;

namespace GameClient
{
	[RequireComponent(typeof(Camera))]
	public abstract class AbstractCameraDirector : NotificationMonoBehaviour
	{
		public eGameMode GameMode;
		
		[SerializeField]
		protected CameraControlData controlData;
		
		// when the game is running in the editor but debugging the touch input, the camera must also be set to touch input
		// when this occurs, the input handler will be touch, even though the Unity Editor is running.
		[SerializeField]
		[Tooltip ( "When enabled and running in editor camera director will initialize with a touch input handler instead of mouse" )]
		protected bool debugTouchInput = false;

		private bool isInitialized = false;
		private Camera activeCamera;

		public UnityEngine.Camera ActiveCamera
		{
			get
			{
				return this.activeCamera;
			}
		}
		
		public int PixelWidth
		{
			get
			{
				return this.ActiveCamera.pixelWidth;
			}
		}
		
		public int PixelHeight
		{
			get
			{
				return this.ActiveCamera.pixelHeight;
			}
		}

		protected void Awake()
		{
			Initialize();	
		}

		protected virtual void Initialize()
		{
			// Both Awake and RegisterControl reach this method, and the flag makes the base work
			// run once; overrides in subclasses still run their own code on each call.
			if (this.isInitialized)
				return;
			
			this.isInitialized = true;
			this.RegisterCamera();

			this.UpdateControlData();		
		}
		
		public Rect GetBounds()
		{
			return this.controlData.SceneBounds;
		}
		
		public void SetBounds(Rect newBounds)
		{
			this.controlData.SceneBounds = newBounds;
		}

		private void RegisterCamera()
		{
			this.activeCamera = GetComponent<Camera>();
						
			// Directors with MODE_INVALID, or created when no service provider exists, are not
			// registered, though their camera is still cached.
			if (CameraCollectionService.Current != null && this.GameMode != eGameMode.MODE_INVALID)
				CameraCollectionService.Current.RegisterCamera(this);
		}

		private void UpdateControlData()
		{
			this.controlData.ActiveCamera = this.ActiveCamera;					
	
			// Touch input is used on mobile, or in the editor when debugTouchInput is set; every
			// other case gets mouse and keyboard input.
			if (Application.isMobilePlatform || 
				(this.debugTouchInput && Application.isEditor) )
			{
				this.controlData.InputHandler = new CameraTouchInputHandler();
			}
			else
			{
				this.controlData.InputHandler = new CameraMouseAndKeyboardInputHandler();
			}						
		}		
		
		public void RegisterControl(AbstractCameraControl control)
		{
			Initialize();
			control.SetControlData(this.controlData);
		}
		
		public bool TryGetViewportCoords(RectTransform rect, out Vector3 bottomLeft, out Vector3 topRight)
		{
			Vector3[] worldCorners = new Vector3[4];
			rect.GetWorldCorners(worldCorners);
			
			// GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
			// bottom-right, so indices 0 and 2 are opposite corners.
			bottomLeft = ActiveCamera.WorldToViewportPoint(worldCorners[0]);
			topRight = ActiveCamera.WorldToViewportPoint(worldCorners[2]);
			
			// Returns false only when the rect lies wholly off one side of the viewport. For
			// example, x values of -0.2 and 0.3 overlap, so the result is true. The out values are
			// set in both cases.
			if ((bottomLeft.x < 0 && topRight.x < 0) ||
				(bottomLeft.y < 0 && topRight.y < 0) ||
				(bottomLeft.x > 1 && topRight.x > 1) ||
				(bottomLeft.y > 1 && topRight.y > 1))
			{
				return false;
			}
				
			return true;
		}

		protected override void OnDestroy()
		{
			// When no service provider exists, the method returns at once.
			if (CameraCollectionService.Current == null)
				return;

			CameraCollectionService.Current.UnregisterCamera(this);

			base.OnDestroy();
		}
	}
}
