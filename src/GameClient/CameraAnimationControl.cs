/*
 * Animates the camera toward a target ground position and an optional zoom, driven from LateUpdate
 * only while the component is enabled. FocusPoint, FocusAndZoom and UIFocusAndZoom store targets
 * and call BeginAnimation, which turns the duration into a per-second rate, keeps the current
 * height and enables the component. LateUpdate then eases toward the targets until progress
 * reaches 1 or unlocked pointer movement interrupts, and EndAnimation clears the targets and
 * disables it. UIFocusAndZoom also records the zoom from before the animation and restores it once
 * the panel stack returns to the parent panel.
 */
using System.ComponentModel;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient {
	public class CameraAnimationControl : AbstractCameraControl {		
        #region Logger

        private static ILogger Logger
        {
            get { return LogManager.Current.GetLogger<CameraAnimationControl>(); }
        }

        #endregion

		public delegate void OnAnimCompleteDelegate();
		public OnAnimCompleteDelegate OnAnimComplete;
		public delegate void OnAnimUpdateDelegate();
		/// <summary>
		/// Invoked at the end of every animated LateUpdate step, after position and zoom have been
		/// applied.
		/// </summary>
		public OnAnimCompleteDelegate OnAnimUpdate;

		
		// this should be the relative amount above the min zoom.
		private const int DEFAULT_ZOOM_PAR = -1;
		/// <summary>
		/// Added to the director's MinFreeZoom when the zoom is given as the -1 sentinel; for
		/// example, 2 above a minimum of 10 targets 12.
		/// </summary>
		[SerializeField]
		protected float DefaultZoomAboveMin;
		/// <summary>
		/// Seconds used when the duration is the -1 sentinel; BeginAnimation inverts this value
		/// into currentRate.
		/// </summary>
		[SerializeField]
		protected float DefaultZoomDuration = 1f;

		[SerializeField]
		private CameraTranslator translator = new CameraTranslator();
		[SerializeField]
		private CameraZoomer zoomer = new CameraZoomer();

		private GameCameraDirector cameraDirector;

	    // apparently this class has to be "enabled" to work so these values must be null checked before accepting them as valid.
	    private Vector3? targetPosition;
		private float? targetZoom;
		/// <summary>
		/// Progress per second, equal to 1 / duration. A duration of 0 makes it infinite.
		/// </summary>
		private float currentRate;
		private float currentLerpValue;
		private bool currentLockCameraState;
		private OnAnimCompleteDelegate currentCallback;
		/// <summary>
		/// Non-null while a UI focus is waiting to be undone. It also keeps UIFocusAndZoom from
		/// subscribing to the panel stack twice.
		/// </summary>
		private float? preAnimationZoom;
		private PanelViewStack panelViewStack;


        protected override void Awake() {
			base.Awake();

			cameraDirector = GetComponent<GameCameraDirector> ();
			translator.Initialize(ActiveCamera);
            zoomer.Initialize(ActiveCamera);
			
			panelViewStack = PanelViewService.Current.PanelViewStack;
			// LateUpdate only runs while the component is enabled, so it stays idle until
			// BeginAnimation.
			enabled = false;
		}
		
		protected void OnDestroy() {
			if(!Application.isPlaying) {
				return;
			}
			
			if(panelViewStack != null) {
				panelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
			}
		}
		
		public void FocusPoint(Vector3 newPosition, float duration = DEFAULT_ZOOM_PAR, bool lockCamera = false, OnAnimCompleteDelegate callback = null) {
			// Finishes any running animation first: its lock is released and its callback fires
			// before the new targets and callback replace them.
			CleanUpAnimation();
			targetPosition = newPosition;
			currentLockCameraState = lockCamera;
			currentCallback = callback;
			BeginAnimation(duration);
		}
		
		public void FocusAndZoom(Vector3 newPosition, float newZoom = DEFAULT_ZOOM_PAR, float duration = DEFAULT_ZOOM_PAR, bool lockCamera = false, OnAnimCompleteDelegate callback = null) {
			// Set before FocusPoint, because its cleanup leaves targetZoom untouched. A value of
			// -1 is resolved later in BeginAnimation.
			targetZoom = newZoom;
			FocusPoint (newPosition, duration, lockCamera, callback);
		}

		public void UIFocusAndZoom(Vector3 newPosition, float newZoom = DEFAULT_ZOOM_PAR, float duration = DEFAULT_ZOOM_PAR, bool lockCamera = false, OnAnimCompleteDelegate callback = null) {
			// Only the first UI focus in a chain records the zoom, so later UI focuses still
			// restore the zoom from before the first one.
			if(preAnimationZoom == null) {
				preAnimationZoom = zoomer.CurrentZoom;
				panelViewStack.PropertyChanged += PanelViewStack_PropertyChanged;
			}
			FocusAndZoom(newPosition, newZoom, duration, lockCamera, callback);
		}
		
		void PanelViewStack_PropertyChanged (object sender, PropertyChangedEventArgs e) {
			if(panelViewStack.CurrentPanelType != PanelType.Parent) {
				return;
			}
			// Unsubscribing before the restore means later panel changes do not restore again.
			panelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
			RecallPreviousState();
		}
		
		private void RecallPreviousState(float duration = DEFAULT_ZOOM_PAR, bool lockCamera = false, OnAnimCompleteDelegate callback = null) {
			if(preAnimationZoom == null) { 
				return; 
			}
			// Keeps the current position and animates only the zoom back. Clearing
			// preAnimationZoom lets the next UIFocusAndZoom record a fresh value.
			FocusAndZoom (translator.Position, preAnimationZoom.Value, duration, lockCamera, callback);
			preAnimationZoom = null;
		}
		
		public void CancelAnimations() {
			ResetState ();
		}
		
		private void LateUpdate() {
			if (currentLerpValue >= 1f) {
                EndAnimation ();
                return;
            }

            // Without a lock, any pointer drag or keyboard pan reported by the input handler ends
            // the animation.
            if (!currentLockCameraState && controlData.InputHandler.GetPointerMoving) {
                EndAnimation ();
                return;
            }

			// Each frame moves a growing fraction of the remaining distance, which eases the
			// motion out. With duration 0 the rate is infinite, so the step is 1 and the values
			// jump straight to the target.
			float lerpStep = float.IsInfinity(currentRate) ? 1f : currentLerpValue;

			if(targetPosition != null) {
				// Every intermediate position is clamped to the shared SceneBounds.
				translator.Position = translator.ClampToBounds (controlData.SceneBounds, Vector3.Lerp(translator.Position, targetPosition.Value, lerpStep));
			}

			if(targetZoom != null)  {
				zoomer.CurrentZoom = Mathf.Lerp(zoomer.CurrentZoom, targetZoom.Value, lerpStep);
			}
			
			// For example, a 0.5 s duration gives rate 2, so at 60 fps progress grows by about
			// 0.033 per frame and ends after about 30 frames.
			currentLerpValue += Time.deltaTime * currentRate;
			
			if(OnAnimUpdate != null) {
				OnAnimUpdate();
			}
		}

		/// <summary>
		/// Locks or unlocks only when the animation asked for a lock. Lock and unlock use the same
		/// key, so they pair up.
		/// </summary>
		private void LockCamera(bool shouldLock, bool lockStatus) {
			if (shouldLock) {
				if (cameraDirector != null) {
					cameraDirector.LockCameraControl ("_CameraAnimation", lockStatus);
				} else {
					Logger.Warn ("Attempting to Lock Input, but no Game Camera Director exists.");
				}
			}
		}
		
		private void BeginAnimation(float duration) {
			LockCamera (currentLockCameraState, true);
			// Example: 0.25 s gives a rate of 4 per second, and -1 with DefaultZoomDuration 1
			// gives 1.
			currentRate = duration == DEFAULT_ZOOM_PAR ? DefaultZoomDuration : duration;
			currentRate = 1f/currentRate;
			currentLerpValue = 0f;
			
			if (targetPosition != null) {
				// Only x and z animate; the height stays at the translator's current y.
				targetPosition = new Vector3 (targetPosition.Value.x, translator.Position.y, targetPosition.Value.z);
			}

			if(targetZoom != null && targetZoom.Value == DEFAULT_ZOOM_PAR) {
                targetZoom = DefaultZoomAboveMin;
                if (cameraDirector != null && cameraDirector.ZoomControl != null) {
                    targetZoom += cameraDirector.ZoomControl.MinFreeZoom;
                }
			}

			enabled = true;
		}
		
		private void EndAnimation() {
			CleanUpAnimation ();
			
			targetPosition = null;
			targetZoom = null;
			enabled = false;
		}

		private void CleanUpAnimation() {
			// Reads currentLockCameraState before a new focus overwrites it, so the previous
			// animation's lock is the one released.
			LockCamera(currentLockCameraState, false);
			
			if(currentCallback != null) {
				// Fires on completion, interruption, cancellation or replacement alike.
				currentCallback();
			}
			
			currentCallback = null;
		}
		
		private void ResetState() {
			// The component is enabled only while an animation runs, so cancelling while idle
			// fires no callback.
			if(enabled) {
				EndAnimation();
			}
		}
	}
}
