/*
 * Ties a bubble object's visibility to the city camera's UI toggle event. Start subscribes,
 * SetVisibility applies each toggle, and OnDestroy unsubscribes so the camera keeps no handler for
 * a destroyed object.
 */
using UnityEngine;
using Turbine;

namespace GameClient {

    class FreeButton : MonoBehaviour {

        [SerializeField]
        private GameObject bubbleObject = null;

        private GameCameraDirector cityCamera = null;

        private void Start() {
            // Shows or hides the bubble object whenever the city camera toggles UI elements.
            cityCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
            cityCamera.ToggleUIElementsAction += SetVisibility;
        }

        private void OnDestroy() {
            // Skipped if Start never ran, since cityCamera is only assigned there.
            if (cityCamera != null) {
                cityCamera.ToggleUIElementsAction -= SetVisibility;
                cityCamera = null;
            }
        }

        private void SetVisibility(bool visible) {
            bubbleObject.SetActive(visible);
        }

    }
}
