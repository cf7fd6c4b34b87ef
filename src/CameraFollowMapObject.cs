/*
 * Lets a map object take the camera when it is clicked. Selection starts a coroutine that each
 * frame eases the active camera toward the object's map coordinate. Map x maps to world x and map
 * y to world z. The camera stops following when the object is deselected or disabled, or when a
 * new press arrives. While CurrentCoord has no value, the camera waits in place.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using GameClient;
using GameClient.Map;
using GameShared.Map;
using Turbine.Logging;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using Turbine;

// Add to map objects that can be focused by the camera (e.g. Player, Bosses)
//
public class CameraFollowMapObject : NotificationMonoBehaviour, IPointerClickHandler {
	private GameClient.CameraTranslationControl translator;

	private bool currentlySelected = false;
	public bool CurrentlySelected {
		get { return currentlySelected; }
		set {
			// The equality check stops repeated assignments from firing the callback again or
			// starting a second camera coroutine.
			if (currentlySelected != value) {
				SetProperty(ref currentlySelected, value, "CurrentlySelected");
				if (OnSelectionChanged != null) {
					OnSelectionChanged(value);
				}

				if (CurrentlySelected) {
					Turbine.ServiceProvider.Current.GetRequiredService<MapSelectionModel>().ClearSelection();

					// Start moving the camera
					StartCoroutine(MoveCameraCoroutine());
				}
			}
		}
	}
	public Action<bool> OnSelectionChanged;

	private MapCoord? currentCoord = null;
	public MapCoord? CurrentCoord { 
		get { return currentCoord; } 
		set { currentCoord = value; }
	}

	private void Awake() {
		translator = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().TranslationControl;
	}

	private void OnEnable() {
		// Sets the field directly rather than through the setter, so enabling the object neither
		// raises notifications nor starts the coroutine.
		currentlySelected = false;
	}

	private void OnDisable() {
		if (CurrentlySelected) {
			CurrentlySelected = false;
		}
	}

	private IEnumerator MoveCameraCoroutine() {
		float lerpValue = 0f;
		Vector3 newPosition = translator.Position;

		Vector3 coordPosition = Vector3.zero;

		while (true) {
			// This runs before the coordinate check, so a press cancels following even while no
			// coordinate is known.
			if (!currentlySelected || IsInputDown()) {
				CurrentlySelected = false;
				yield break;
			}

			if (!CurrentCoord.HasValue) {
				yield return null;
				continue;
			}

			if (lerpValue < 1f) {
				// lerpValue grows by frame time up to 1. Each frame lerps from the previous
				// position, so at 0.1 the camera covers a tenth of the remaining gap.
				lerpValue = Mathf.Min(lerpValue + Time.deltaTime, 1f);
			}
			
			coordPosition.x = CurrentCoord.Value.x;
			coordPosition.z = CurrentCoord.Value.y;

			newPosition = Vector3.Lerp(newPosition, coordPosition, lerpValue);
			translator.MoveTo(newPosition);

			yield return null;
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		CurrentlySelected = true;
		CurrentCoord = null;
	}
	
	private bool IsInputDown() {
		if (Application.isMobilePlatform) {
			if (Input.touchCount == 0) {
				return false;
			}
			Touch touch = Input.GetTouch(0);    // First touch
			return touch.phase == TouchPhase.Began;
		}
		else {
			return Input.GetMouseButtonDown(0);
		}
	}
}
