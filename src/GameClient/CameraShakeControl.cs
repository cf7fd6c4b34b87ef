/*
 * Starts a camera shake by passing an intensity and a playback speed to an assigned Animator and
 * firing its shake trigger. Awake removes the component when no Animator is assigned.
 */
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient {
    public class CameraShakeControl : AbstractCameraControl {

        [Tooltip("Drag the SHAKE pad game object here. This will allow the code to use the attached Animator component.")]
        [SerializeField] private Animator shakeAnimator; 

        private ILogger log = LogManager.Current.GetLogger<CameraShakeControl>();

        [Tooltip("This is a multiplier on the intensity so you can control the maximum shake per camera, because not all the cameras shake the same amount.")]
        [SerializeField] private float cameraSpecificIntensityMultiplier = 1.0f;

        protected override void Awake() {
            base.Awake();
            if (shakeAnimator == null) {
                log.Warn("Camera Shake Control doesn't reference an Animator. Removing!");
                // Destroy takes effect later, so the rest of Awake still runs.
                Destroy(this);
            }


        }

        //This function is simply setting some values on the Animator component to query when we handle the animations.
        public void CameraShake(float intensity = 0.50f, float speed = 1.0f)
        {
			// Negative speeds become 0, which stops the Animator's playback.
			speed = Mathf.Max (0,speed);
			intensity = Mathf.Clamp (intensity, 0f, 1f);
			// The clamped multiplier is written back to the field and persists. For example,
			// intensity 0.5 with multiplier 0.6 sends 0.3.
			cameraSpecificIntensityMultiplier = Mathf.Clamp (cameraSpecificIntensityMultiplier, 0f, 1f);
            shakeAnimator.SetFloat("ShakeIntensity", intensity * cameraSpecificIntensityMultiplier);
            shakeAnimator.speed = speed;
            // The trigger is set last, so the float and speed are already in place when it fires.
            shakeAnimator.SetTrigger("ShakeWithIntensity");
             
        }
    }
}
