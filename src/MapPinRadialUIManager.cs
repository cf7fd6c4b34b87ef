using GameClient;
using GameShared;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Holds the single pin selection on the kingdom map and lends each selected pin a ring menu from a
/// fixed pool.
/// </summary>
public class MapPinRadialUIManager : MonoBehaviour {
	#region MapPinSelectionChangedEvent

	[System.Serializable]
	public class MapPinSelectionChangedEvent : UnityEvent<MapPin> { }

	#endregion

	public MapPinSelectionChangedEvent OnSelectedPinChanged = new MapPinSelectionChangedEvent();

	[SerializeField]
	private float offsetY;

	[SerializeField]
	private float offsetZ;

	// scale from the minimum zoom value to the maximum zoom value
	[SerializeField]
	private float minScale = 0.5f;
	[SerializeField]
	private float maxScale = 1f;
	[SerializeField]
	private float minZoom;
	[SerializeField]
	private float maxZoom;

	[SerializeField]
	private MapPinRadialUI[] childMenus;

	private GameCameraDirector cameraDirector;

	private MapPin currentPin;
	private MapPinRadialUI currentMenu;

	private Queue<MapPinRadialUI> menuQueue = new Queue<MapPinRadialUI>();

	// static singleton for simple initial implementation
	private static MapPinRadialUIManager current;

	public static MapPinRadialUIManager Current {
		get { return current; }
	}

	public MapPin CurrentPin {
		get {
			return this.currentPin;
		}
		private set {
			if(this.currentPin != value) {
				this.currentPin = value;
				// Listeners are told only when the selection actually changes, including when it
				// changes to null.
				OnSelectedPinChanged.Invoke(currentPin);
			}
		}
	}

	public bool HasSelection {
		get { return CurrentPin != null; }
	}

	public MapPinRadialUI CurrentMenu {
		get { return this.currentMenu; }
	}

	private void Awake() {
		// Set in Awake so pins and menus can reach Current from their own Start.
		current = this;
	}

	private void Start() {
		cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.Kingdom);
		cameraDirector.ZoomControl.OnCameraZoom += new CameraZoomControl.CameraZoomDelegate(OnZoomChanged);
		cameraDirector.AnimationControl.OnAnimUpdate += UpdateLOD;

		for (int i = 0; i < childMenus.Length; i++) {
			menuQueue.Enqueue(childMenus[i]);
		}
		UpdateLOD();
	}

	private void OnDestroy() {
		current = null;
		if (cameraDirector != null) {
			cameraDirector.ZoomControl.OnCameraZoom -= new CameraZoomControl.CameraZoomDelegate(OnZoomChanged);
			cameraDirector.AnimationControl.OnAnimUpdate -= UpdateLOD;
		}
	}

	private void OnDisable() {
		// Clears the selection when disabled, so the pooled menu goes back to the queue and isn't
		// lost.
		DeselectCurrentPin();
	}

	public void OnLevelOfDetailChanged(int level) {
		if (CurrentPin != null && CurrentPin.PinType == MapPin.MapPinType.SeatOfPower &&
			CurrentPin.SeatEntryManager.SoPData.KingdomMapZoomLevel < level) {
			DeselectPin(CurrentPin);
		}
	}

	private void OnZoomChanged(float delta) {
		float currentZoom = cameraDirector.ZoomControl.CurrentZoom;
		// Zooming further while already past maxZoom drops the selection, unless a seat is being
		// force-selected.
		if(delta > 0 && currentZoom > maxZoom) {
			if (CurrentPin != null &&
				SeatsOfPowerKingdomMapManager.ForceSelectedSeat == GameShared.DataID.Invalid) {
				DeselectPin(CurrentPin);
			}
		}
		else {
			UpdateLOD();
		}
	}

	private void UpdateLOD() {
		// InverseLerp clamps to 0..1, so the scale stays within minScale..maxScale. With minZoom
		// 10, maxZoom 30 and zoom 20, lerpAmt is 0.5 and the scale is 0.75 at the defaults.
		float lerpAmt = Mathf.InverseLerp(minZoom, maxZoom, cameraDirector.ZoomControl.CurrentZoom);
		float scale = Mathf.Lerp(minScale, maxScale, lerpAmt);
		for (int i = 0; i < childMenus.Length; i++) {
			childMenus[i].transform.localScale = Vector3.one * scale;
		}
	}

	#region Actions

	/// <summary>
	/// Deselects the given map pin, only if it's the pin that is currently selected.
	/// </summary>
	/// <returns>True if the pin is found and deselected; false if not.</returns>
	public bool DeselectPin(MapPin pin) {
		if (CurrentPin == pin) {
			// Closes the menu and returns it to the pool before the selection is cleared, while
			// currentMenu still refers to it.
			currentMenu.Close();
			ReturnRadialMenu(currentMenu);
			currentMenu = null;
			CurrentPin = null;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Makes the pin the selection and opens a radial menu on it.
	/// </summary>
	/// <returns>False if the pin is already the selection or no menu is free.</returns>
	public bool SelectPin(MapPin pin) {
		if (CurrentPin == pin) {
			return false;
		}
		DeselectCurrentPin();

		MapPinRadialUI menu = GetHiddenRadialMenu();
		if (menu == null) {
			return false;
		}
		currentMenu = menu;
		// The pin is current before the menu opens, since the menu reads it.
		CurrentPin = pin;
		currentMenu.OpenAt(pin.transform.position);
		return true;
	}

	/// <summary>
	/// Deselects the given pin if it is the selection, otherwise whatever pin or seat is selected.
	/// </summary>
	public void DeselectPinOrSeat(MapPin pin) {
		if (!DeselectPin(pin)) {
			DeselectCurrentPin();
		}
	}

	/// <summary>
	/// If a pin is selected, deselects the current pin.
	/// </summary>
	public void DeselectCurrentPin() {
		if (CurrentPin != null) {
			DeselectPin(CurrentPin);
		}
	}

	private MapPinRadialUI GetHiddenRadialMenu() {
		if(menuQueue.Count > 0) {
			return menuQueue.Dequeue();
		}
		// Returns null once every pooled menu is in use; callers must handle that.
		return null;
	}

	private void ReturnRadialMenu(MapPinRadialUI radialUI) {
		menuQueue.Enqueue(radialUI);
	}
	#endregion

	#region UI Interaction Actions

	public void OnPointerDown() {
		pointerMoved = false;
	}

	public void OnPointerDrag() {
		pointerMoved = true;
	}

	// this doesn't allow action on pinch
	bool pointerMoved;
	/// <summary>
	/// A tap on the background clears the selection, but a drag or pan that ended there does not.
	/// </summary>
	public void OnPointerClick() {
		if (!pointerMoved) {
			DeselectCurrentPin();
		}
	}

	#endregion
}
