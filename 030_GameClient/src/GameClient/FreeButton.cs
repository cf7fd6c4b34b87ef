using UnityEngine;
using Turbine;

namespace GameClient {

    class FreeButton : MonoBehaviour {

        [SerializeField]
        private GameObject bubbleObject = null;

        private void Start() {
            // Shows or hides the bubble object whenever the city camera toggles UI elements.
            CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City).ToggleUIElementsAction += SetVisibility;
        }

        private void SetVisibility(bool visible) {
            bubbleObject.SetActive(visible);
        }

    }
}
