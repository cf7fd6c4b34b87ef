/*
 * Shows the radial menu for whichever pin MapPinRadialUIManager has selected. While the menu is
 * open, Update keeps it on that pin's position. Open picks the home or seat nameplate and sets the
 * animator's "open" flag. Info and GoTo branch on the pin type: home pins use PlayerModel, and
 * seat pins run commands on the pin's SeatEntryManager.
 */
using GameClient;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;
using UnityEngine;

public class MapPinRadialUI : MonoBehaviour {
	[SerializeField]
	private Animator animator;

	private Bindings bindings;

	[SerializeField]
	private GameObject seatNameplate;

	[SerializeField]
	private GameObject homeNameplate;

	/// <summary>
	/// Set by Open and cleared by Close; Update follows the pin only while this is true.
	/// </summary>
	private bool showing = false;

	public Animator Animator {
		get {
			if (this.animator == null) {
				this.animator = GetComponent<Animator>();
			}
			return this.animator;
		}
	}

	public Bindings Bindings {
		get {
			if (this.bindings == null) {
				this.bindings = GetComponent<Bindings>();
			}
			return this.bindings;
		}
	}

	public MapPin CurrentPin {
		get { return MapPinRadialUIManager.Current.CurrentPin; }
	}

	public bool IsShowing {
		get { return showing; }
	}

	public void OpenAt(Vector3 pt) {
		transform.position = pt;
		Open();
	}

	void Update() {
		if (!showing) {
			return; 
		}

		// Keeps the menu on the pin as the pin's position changes.
		if (CurrentPin.transform.position != this.transform.position) {
			this.transform.position = CurrentPin.transform.position;
		}
	}

	public void Open() {
		showing = true;

		if (CurrentPin.PinType == MapPin.MapPinType.PlayerHome) {
			homeNameplate.SetActive(true);
			seatNameplate.SetActive(false);
		}
		else {
			homeNameplate.SetActive(false);
			seatNameplate.SetActive(true);
		}

		// The object is activated before the animator flag is set. Close only clears the flag, so
		// the animator handles hiding.
		gameObject.SetActive(true);
		Animator.SetBool("open", true);
	}

	public void Close() {
		showing = false;
		Animator.SetBool("open", false);
	}

	public void Info() {
		if (CurrentPin == null) {
			Debug.LogError("Kingdom Radial UI has no selected map pin");
			return;
		}

		if (CurrentPin.PinType == MapPin.MapPinType.PlayerHome) {
			PlayerInfo();
		}
		else {
			SeatInfo();
		}
	}

	public void GoTo() {
		if (CurrentPin == null) {
			Debug.LogError("Kingdom Radial UI has no selected map pin");
			return;
		}

		if (CurrentPin.PinType == MapPin.MapPinType.PlayerHome) {
			PlayerGoTo();
		}
		else {
			SeatGoTo();
		}
	}

	private void PlayerGoTo() {
		// Transitions to the combat map at the player's home location.
		SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, PlayerModel.Current.MapHome.location);
	}

	private void PlayerInfo() {
		PanelViewStack stack = PanelViewService.Current.PanelViewStack;
		PlayerModel model = PlayerModel.Current;
		PanelOptions options = new PanelOptions { panelType = PanelType.PlayerProfile };
		options.DataContext = model.MyPlayer;
		// The profile panel is pushed deferred on the promise that selects the player's own ID.
		IPromise showPlayerPromise = model.SelectPlayerDeferred(model.MyPlayer.PlayerId);
		stack.PushPanelDeferred(options, showPlayerPromise);
	}

	private void SeatGoTo() {
		// Delegates to the seat entry's command, so that command's own can-execute check and
		// travel logic apply.
		CurrentPin.SeatEntryManager.GoToLocationCommand.Execute(null);
	}

	private void SeatInfo() {
		CurrentPin.SeatEntryManager.OpenDetailPanelCommand.Execute(null);
	}
	
}
