/*
 * Drives one kingdom-map pin for either a seat of power or a player home. A click counts only if
 * the pointer went down and no drag happened in between. A valid click asks MapPinRadialUIManager
 * to select the pin, which focuses the kingdom camera, or to deselect it. Show and Hide either run
 * the Transitioner or set alpha and the collider immediately. UpdateSelectedState dims the pin
 * whenever some other pin is selected.
 */
using GameClient;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class MapPin : PanelView, IDragHandler, IPointerDownHandler, IPointerClickHandler {
	public enum MapPinType {
		SeatOfPower,
		PlayerHome
	}

	/// <summary>
	/// The alpha used for pins that are not selected while another pin is.
	/// </summary>
	public const float FadedMapPinAlpha = 0.3f;

	[SerializeField]
	private MapPinType pinType;
	private Bindings bindings;
	private CanvasGroup canvasGroup;
	private SeatOfPowerEntryManager seatEntryManager;
	private FadeTween fadeTween;
	private Collider colliderComponent;
	private bool pointerDown;
	/// <summary>
	/// The zoom target passed to FocusAndZoom when this pin is selected.
	/// </summary>
	public float zoomTo = 24.45f;
	
	public int ZoomLevel { get; set; }

	public MapPinType PinType {
		get { return this.pinType; }
	}

	/// <summary>
	/// Looked up on the first access and cached; the CanvasGroup and FadeTween accessors below work
	/// the same way.
	/// </summary>
	public Bindings Bindings {
		get {
			if (this.bindings == null) {
				this.bindings = GetComponent<Bindings>();
			}
			return this.bindings;
		}
	}

	public MapPinRadialUIManager RadialUIManager {
		get { return MapPinRadialUIManager.Current; }
	}

	public CanvasGroup CanvasGroup {
		get {
			if(this.canvasGroup == null) {
				this.canvasGroup = GetComponent<CanvasGroup>();
			}
			return this.canvasGroup;
		}
	}

	public CanvasGroup ParentCanvasGroup { get; set; }
	public SeatOfPowerEntryManager SeatEntryManager {
		get { return this.seatEntryManager; }
		set {
			this.SetProperty(ref this.seatEntryManager, value, "SeatEntryManager");
		}
	}
	
	public FadeTween FadeTween {
		get {
			if(this.fadeTween == null) {
				this.fadeTween = GetComponent<FadeTween>();
			}
			return this.fadeTween;
		}
	}

	/// <summary>
	/// The search starts at the parent, so the pin's own CanvasGroup is never returned here.
	/// Starting alpha matches the current showing state.
	/// </summary>
	private void Start() {
		ParentCanvasGroup = transform.parent.GetComponentInParent<CanvasGroup>();
		if(!IsShowing) {
			CanvasGroup.alpha = 0f;
		} else {
			CanvasGroup.alpha = 1f;
		}
		colliderComponent = GetComponent<Collider>();
	}

	private void OnClicked() {
		// Clicks are ignored while the parent group is not fully opaque, for example during a
		// fade.
		if (ParentCanvasGroup.alpha != 1f) {
			return;
		}
		SelectPin();
	}

	public bool IsSelected {
		get { return MapPinRadialUIManager.Current != null && MapPinRadialUIManager.Current.CurrentPin == this; }
	}

	public void SelectPin() {
		// SelectPin fails when this pin is already selected or no radial menu is free. The
		// fallback then deselects this pin if it is the current one, so a second click toggles the
		// selection off; otherwise it clears whatever pin is current.
		if(RadialUIManager.SelectPin(this)) {
			// Move to top of hierarchy so other pins don't overlap this one
			transform.SetAsLastSibling();

			GameCameraDirector camDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.Kingdom);
			camDirector.AnimationControl.FocusAndZoom(transform.position, zoomTo, -1f, false);
		} else {
			RadialUIManager.DeselectPinOrSeat(this);
		}
	}

	/// <summary>
	/// If the pin is already showing, only the callback runs. When animating, any running
	/// transition is forced to finish first, and the callback waits for TransitionShow.
	/// </summary>
	public override IPromise Show(bool animate, System.Action onDidShow) {
		if(!_isShowing) {
			_isShowing = true;

			if(animate && Transitioner != null) {
				Transitioner.ForceComplete();
				if(colliderComponent != null) {
					colliderComponent.enabled = true;
				}
				return Transitioner.TransitionShow().Then(() => {
					if(onDidShow != null) {
						onDidShow();
					}
				});
			} else {
				CanvasGroup.alpha = 1f;
				if(colliderComponent != null) {
					colliderComponent.enabled = true;
				}
				if(onDidShow != null) {
					onDidShow();
				}
			}
		}
		else {
			if (onDidShow != null) {
				onDidShow();
			}
		}

		return Promise.FromSuccess();
	}

	/// <summary>
	/// When a FadeTween exists, its target is updated; if the tween is playing, it carries the
	/// alpha there, and otherwise the alpha is set directly.
	/// </summary>
	private void FadeTo(float value) {
		if(CanvasGroup.alpha != value) {
			if(this.FadeTween != null) {
				this.FadeTween.toAlpha = value;
				if(this.FadeTween.IsPlaying) {
					return;
				}
			}
			CanvasGroup.alpha = value;
		}
	}
	
	/// <summary>
	/// For example, if another pin is selected, this pin fades to 0.3; if nothing is selected, or
	/// this pin is the selection, it fades to 1.
	/// </summary>
	public void UpdateSelectedState() {
		if(MapPinRadialUIManager.Current.HasSelection && !IsSelected) {
			FadeTo(FadedMapPinAlpha);
		}
		else {
			FadeTo(1f);
		}
	}

	/// <summary>
	/// The collider is disabled before any animation so a hiding pin stops taking input. A pin that
	/// is already hidden is still forced to alpha 0 with its collider off.
	/// </summary>
	public override IPromise Hide(bool animate, System.Action onDidHide) {
		if(_isShowing) {
			_isShowing = false;

			if(animate && Transitioner != null) {
				if(colliderComponent != null) {
					colliderComponent.enabled = false;
				}
				return Transitioner.TransitionHide().Then(() => {
					if(onDidHide != null) {
						onDidHide();
					}
				});
			} else {
				CanvasGroup.alpha = 0f;
				if (colliderComponent != null) {
					colliderComponent.enabled = false;
				}
				if(onDidHide != null) {
					onDidHide();
				}
			}
		} 
		else {
			CanvasGroup.alpha = 0f;
			if(colliderComponent != null) {
				colliderComponent.enabled = false;
			}
			if(onDidHide != null) {
				onDidHide();
			}
		}
		return Promise.FromSuccess();
	}

	public void OnDrag(PointerEventData eventData) {
		// A drag clears the press, so releasing after a drag does not select the pin.
		this.pointerDown = false;
	}

	public void OnPointerDown(PointerEventData eventData) {
		this.pointerDown = true;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (this.pointerDown) {
			OnClicked();
		}
	}
}
