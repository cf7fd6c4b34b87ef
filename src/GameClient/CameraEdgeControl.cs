/*
 * Pans the camera while the held pointer sits outside a central viewport box, and runs only while
 * advanced teleport mode is on. Awake subscribes to the teleport model. On enable and on each
 * change of its mode flag, the director's translation control is switched to the opposite state,
 * so only one of the two drives panning. Update turns the pointer position into a per-frame
 * velocity, and LateUpdate adds it to the translator.
 */
using UnityEngine;
using Turbine.Bindings;
using GameClient.Map;
using Turbine;

namespace GameClient {
	public class CameraEdgeControl : AbstractCameraControl {
		
		/// <summary>
		/// Scales the clamped offset together with deltaTime to give the distance moved per frame.
		/// </summary>
		[Range(0, 100)]
		[SerializeField]
		private float panVelocityDampFactor = 7.5f;
		
		[SerializeField]
		private CameraTranslator translator = new CameraTranslator();
		
		/// <summary>
		/// Corners of the inner viewport box; a pointer outside it on any axis pans the camera.
		/// </summary>
		[SerializeField]
		private Vector2 minScreenDetectCoords = new Vector2(.25f, .25f);
		
		[SerializeField]
		private Vector2 maxScreenDetectCoords = new Vector2(.75f, .75f);
		
		private Vector3 moveVelocity;

		private AdvancedTeleportModel advancedTeleportService;

		private GameCameraDirector director;
		
        public ICameraInputHandler InputHandler {
            get {
                return controlData.InputHandler;
            }
        }

		// Use this for initialization
		protected override void Awake () {
			base.Awake();
			
			advancedTeleportService = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();
			advancedTeleportService.PropertyChanged += AdvancedTeleportService_PropertyChanged;

			director = GetComponent<GameCameraDirector> ();

		}
		
		protected void OnEnable() {
			UpdateTranslationControlScheme ();
		}

		protected void OnDestroy() {
			advancedTeleportService.PropertyChanged -= AdvancedTeleportService_PropertyChanged;
		}

		private void UpdateTranslationControlScheme() {
			if (director != null && director.TranslationControl != null) {
				director.TranslationControl.enabled = !advancedTeleportService.AdvancedTeleportModeActive;
			}
			// Because OnEnable also runs this, enabling the component while the mode is off turns
			// it straight back off.
			enabled = advancedTeleportService.AdvancedTeleportModeActive;
		}
		
		// Update is called once per frame
		void Update () {
			HandleInput();
		}
		
		void LateUpdate() {
			if(Vector3.zero != moveVelocity) {
				// moveVelocity already includes deltaTime, so it is added once per frame.
				translator.Position += moveVelocity;
			}
		}
		
		void HandleInput() {
			if(!InputHandler.GetPointerHeld) {
				moveVelocity = Vector3.zero;
				return;
			}
			
			var framePosition = ActiveCamera.ScreenToViewportPoint(InputHandler.FocusPosition);
			
			if(framePosition.x >= maxScreenDetectCoords.x || framePosition.x <= minScreenDetectCoords.x ||
			  framePosition.y <= minScreenDetectCoords.y || framePosition.y >= maxScreenDetectCoords.y) {
				
				// Offset from the viewport centre: a pointer at (0.9, 0.5) gives (0.4, 0), which
				// at factor 7.5 and 0.016 s becomes a step of 0.048 along x.
				var framePositionMod = framePosition - new Vector3(.5f, .5f);
				framePositionMod += InputHandler.GetConstantVelocity();
				// Limits the combined pointer and keyboard offset to length 1.
				framePositionMod = Vector3.ClampMagnitude(framePositionMod, 1f);
				framePositionMod *= panVelocityDampFactor * Time.deltaTime;
				// Viewport y becomes world z, and the height is left unchanged.
				framePositionMod = new Vector3(framePositionMod.x, 0, framePositionMod.y);
				
				moveVelocity = framePositionMod;
			} else {
				moveVelocity = Vector3.zero;
			}
		}
		
		private void AdvancedTeleportService_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals ("AdvancedTeleportModeActive")) {
				UpdateTranslationControlScheme();
			}
		}
	}
}
