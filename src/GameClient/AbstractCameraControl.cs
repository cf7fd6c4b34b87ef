/*
 * Base for camera controls: Awake finds the required director component on the same GameObject and
 * registers itself with it. ActiveCamera reads through controlData, so it fails until
 * SetControlData has supplied the shared data.
 */
using UnityEngine;

namespace GameClient {
    [RequireComponent(typeof(AbstractCameraDirector))]
    public abstract class AbstractCameraControl : MonoBehaviour {
        protected CameraControlData controlData;

        protected Camera ActiveCamera {
            get {
                return controlData.ActiveCamera;
            }
        }

        // Use this for initialization
        protected virtual void Awake () {
            var director = GetComponent<AbstractCameraDirector>();
            director.RegisterControl(this);
        }

        public void SetControlData(CameraControlData data) {
            this.controlData = data;
        }
    }
}
