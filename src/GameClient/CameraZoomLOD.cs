using UnityEngine;
using UnityEngine.Assertions;

namespace GameClient {
    /// <summary>
    /// Drives camera bounds and discrete detail levels from the current zoom.
    /// </summary>
    public class CameraZoomLOD : MonoBehaviour {
        /// <summary>
        /// Thresholds must be ascending; n thresholds give n + 1 levels.
        /// </summary>
        public float[] levelThresholds; // assumes "closest" to "farthest", e.g., [ closest, + ... + , furthest ]
        public Rect closeBounds;
        public Rect farBounds;
        public IntEvent OnChangedLOD;

        private GameCameraDirector cameraDirector;
        /// <summary>
        /// Starts at -1 so the first update always fires the change event.
        /// </summary>
        private int lod = -1;

        private void Start() {
            cameraDirector = GetComponent<GameCameraDirector>();
            cameraDirector.ZoomControl.OnCameraZoom += UpdateLOD;
            // Animations change zoom without firing OnCameraZoom, so animation updates also
            // recompute the level.
            cameraDirector.AnimationControl.OnAnimUpdate += OnAnimationUpdate;
            UpdateLOD(cameraDirector.ZoomControl.CurrentZoom);
        }

        /// <summary>
        /// Only the zoom handler is removed; the animation subscription remains.
        /// </summary>
        private void OnDestroy() {
            if (cameraDirector != null) {
                cameraDirector.ZoomControl.OnCameraZoom -= UpdateLOD;
            }
        }
        
        private void OnAnimationUpdate() {
            UpdateLOD(0);
        }

        private void UpdateLOD(float zoomDelta) {
            var zoom = cameraDirector.ZoomControl;
            // alpha is 0 at min zoom and 1 at max, so bounds move from close to far as zoom rises.
            var alpha = (zoom.CurrentZoom - zoom.MinFreeZoom) / (zoom.MaxFreeZoom - zoom.MinFreeZoom);
            
            // the camera bounds transition between the two values, we could have more controls than just open/close if needed
            cameraDirector.SetBounds(new Rect(
                Vector2.Lerp(closeBounds.position, farBounds.position, alpha), 
                Vector2.Lerp(closeBounds.size, farBounds.size, alpha)));
            
            // assumes |level thresholds| + 1 levels of detail, where lod 0 is closest
            var lastLod = 0;
            // Example: thresholds [5, 10] with zoom 7 gives lod 1 and zoom 12 gives lod 2.
            for(var i = 0; i < levelThresholds.Length; i++) {
                if (cameraDirector.ZoomControl.CurrentZoom <= levelThresholds[i]) {
                    break;
                }
                lastLod++;
            }

            if (lastLod != lod) {
                lod = lastLod;
                OnChangedLOD.Invoke(lod);
            }
        }
    }
}
