/*
 * Shows or hides the HUD by setting a bool on each listed animator in response to camera and
 * pointer activity. Dragging the camera past a threshold, zooming during a press, or a teleport
 * hides it and clears the building selection. A tap with nothing selected and no panel open shows
 * it, as do timeBeforeShow seconds without a held pointer since the last press. After each game
 * mode transition it moves its subscriptions to that mode's camera director. Animate keeps one
 * coroutine running: a new call stops the previous one and fires its callback first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Assets.Scripts.Services.City;
using GameShared;
using Turbine;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient
{
  public class HUDController : MonoBehaviour
  {
    /// <summary>
    /// Animator bool that is true when the HUD is hidden.
    /// </summary>
    public static readonly int IsHiddenAnimatorId = Animator.StringToHash("IsHidden");

    /// <summary>
    /// Target state, set when an animation starts rather than when it ends.
    /// </summary>
    public bool Showing { get; private set; }

    /// <summary>
    /// Distance between the press and the current focus position beyond which a press counts as a
    /// drag, not a tap.
    /// </summary>
    [SerializeField]
    private float movementThreshold = 5f;

    [SerializeField]
    private float timeBeforeShow = 1f;

    [SerializeField]
    private float animationTime = 0.5f;

    [SerializeField]
    private List<Animator> animators = new List<Animator>();

    /// <summary>
    /// Set only for presses that began off UI; taps and zoom reactions require it.
    /// </summary>
    private Vector3? startPointerPosition;

    private ICameraInputHandler inputHandler;

    /// <summary>
    /// Reset on a press, advanced while no pointer is held, and no longer advanced once it reaches
    /// timeBeforeShow.
    /// </summary>
    private float timeSinceLastInput;

    private Coroutine animateRoutine;

    private Action animateCallback;

    private GameCameraDirector cameraDirector;

    /// <summary>
    /// Once set it stays set, so only the first teleport in combat is skipped.
    /// </summary>
    private bool combatMapFirstTeleport;

    private void Awake()
    {
      GameModeManager.Current.GameModeTransitionComplete += Current_GameModeTransitionComplete;
    }

    private void OnDestroy()
    {
      SubscribeToCameraEvents(false, cameraDirector);
      if (GameModeManager.Current != null)
      {
        GameModeManager.Current.GameModeTransitionComplete -= Current_GameModeTransitionComplete;
      }
    }

    private void Current_GameModeTransitionComplete(object sender, GameModeTransitionEventArgs e)
    {
      if (cameraDirector != null)
      {
        // Old subscriptions are dropped first, so the previous mode's camera no longer drives the
        // HUD.
        SubscribeToCameraEvents(false, cameraDirector);
      }

      cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(e.GameMode);
      SubscribeToCameraEvents(true, cameraDirector);
    }

    private void SubscribeToCameraEvents(bool subscribe, GameCameraDirector camera)
    {
      if (camera == null)
      {
        return;
      }

      if (subscribe)
      {
        camera.ZoomControl.OnCameraZoom += ZoomChanged;
        camera.TranslationControl.OnCameraMove += ScrollChanged;
        camera.TranslationControl.OnCameraTeleported += CameraTeleported;
        inputHandler = camera.InputHandler;
      }
      else
      {
        camera.ZoomControl.OnCameraZoom -= ZoomChanged;
        camera.TranslationControl.OnCameraMove -= ScrollChanged;
        camera.TranslationControl.OnCameraTeleported -= CameraTeleported;
        // A null handler stops Update from reading input until a director is subscribed.
        inputHandler = null;
      }
    }

    private void OnEnable()
    {
      Animate(true);
    }

    private void Update()
    {
      if (inputHandler != null)
      {
        HandleInput();
      }
    }

    private void HandleInput()
    {
      // These are independent checks, so a press and a release in the same frame are both handled.
      if (inputHandler.GetPointerDown)
      {
        OnPointerDown();
      }

      if (inputHandler.GetPointerUp)
      {
        OnPointerUp();
      }

      if (!inputHandler.GetPointerHeld)
      {
        HandleTimer();
      }
    }

    private void OnPointerDown()
    {
      if (!inputHandler.HasFocusPosition || EventSystem.current == null)
      {
        return;
      }
      else if (CameraDirectorUtils.IsPointerOverUI(inputHandler.FocusPosition))
      {
        return;
      }

      startPointerPosition = inputHandler.FocusPosition;
      timeSinceLastInput = 0;
    }

    private void OnPointerUp()
    {
      if (!HasMetMovementThreshold())
      {
        OnTap();
      }

      startPointerPosition = null;
    }

    private void OnTap()
    {
      // Releases of presses that began over UI are not treated as taps.
      if (!startPointerPosition.HasValue)
      {
        return;
      }

      var buildingSelectionService = ServiceProvider.Current.GetService<BuildingSelectionService>();
      if (buildingSelectionService.SelectedPlatform == null && PanelViewService.Current.PanelViewStack.CurrentPanelType == PanelType.None && PanelViewService.Current.FeedbackStack.CurrentPanelType == PanelType.None)
      {
        Animate(true);
      }
    }

    private void HandleTimer()
    {
      if (timeSinceLastInput >= timeBeforeShow)
      {
        return;
      }

      // With timeBeforeShow 1 at 60 frames per second, the HUD shows after about 60 frames; the
      // early return then stops further calls.
      timeSinceLastInput += Time.deltaTime;
      if (timeSinceLastInput >= timeBeforeShow)
      {
        Animate(true);
      }
    }

    private void CameraTeleported()
    {
      // The selection is cleared even for the skipped first combat teleport.
      var buildingSelectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
      buildingSelectionService.SelectedPlatform = null;
      if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap && !combatMapFirstTeleport)
      {
        // Edge case hack - since the camera always moves to the defense position on combat entry,
        // the HUD ends up hiding instantly when the mode transition starts.
        // To work around this, we'll ignore the first teleport in combat for now
        combatMapFirstTeleport = true;
        return;
      }

      Animate(false);
    }

    private void ZoomChanged(float delta)
    {
      // Only zoom during a press that began off UI reacts; the selection is cleared even when the
      // HUD is already hidden.
      if (!startPointerPosition.HasValue)
      {
        return;
      }

      var buildingSelectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
      buildingSelectionService.SelectedPlatform = null;

      if (!Showing)
      {
        return;
      }

      Animate(false);
    }

    private void ScrollChanged(Vector3 delta)
    {
      if (!inputHandler.GetPointerHeld)
      {
        return;
      }
      else if (!HasMetMovementThreshold())
      {
        return;
      }

      var buildingSelectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
      buildingSelectionService.SelectedPlatform = null;
      // Runs on every camera move past the threshold; while hidden, each call skips the animators
      // but still minimizes the sidebar.
      Animate(false);
    }

    public void Animate(bool shouldShow, bool skipAnimation = false, Action callback = null)
    {
      if (animateRoutine != null)
      {
        StopCoroutine(animateRoutine);
        // The interrupted animation's callback fires, so its caller is not left waiting.
        HandleAnimateCallback();
      }

      // Cannot animate while disabled, so just cut out early
      if (!isActiveAndEnabled)
      {
        // When disabled, the callback fires at once and Showing is left unchanged.
        animateCallback = callback;
        HandleAnimateCallback();
        return;
      }

      animateRoutine = StartCoroutine(AnimateRoutine(shouldShow, skipAnimation, callback));
    }

    private IEnumerator AnimateRoutine(bool shouldShow, bool skipAnimation, Action callback)
    {
      animateCallback = callback;

      // Animate if we are not already there (otherwise just callback)
      if (Showing != shouldShow)
      {
        // Setting Showing before waiting lets overlapping calls see the new target.
        Showing = shouldShow;
        SetAnimatorsShowState(shouldShow);
        if (skipAnimation)
        {
          yield return StartCoroutine(RushAnimators());
        }
        else
        {
          yield return new WaitForSeconds(animationTime);
        }
      }

      // Hide sidebar if hud is leaving
      if (!Showing)
      {
        // Runs whenever the target is hidden, even when no state change happened.
        HUDSidebarManager.Current.MinimizeContainer();
      }

      HandleAnimateCallback();
    }

    private void HandleAnimateCallback()
    {
      if (animateCallback != null)
      {
        animateCallback();
        // Cleared after invoking, so each callback fires at most once.
        animateCallback = null;
      }
    }

    private void SetAnimatorsShowState(bool shouldShow)
    {
      for (int i = 0; i < animators.Count; i++)
      {
        if (animators[i].isInitialized)
        {
          animators[i].SetBool(IsHiddenAnimatorId, !shouldShow);
        }
        else
        {
          // Animators that are not yet initialized receive the flag later.
          StartCoroutine(DelayedAnimate(animators[i], shouldShow));
        }
      }
    }

    private IEnumerator DelayedAnimate(Animator anim, bool shouldShow)
    {
      // Waits until the animator is initialized or its object is inactive; inactive ones are
      // skipped.
      yield return new WaitUntil(() => anim.isInitialized || !anim.gameObject.activeInHierarchy);
      if (anim.gameObject.activeInHierarchy)
      {
        anim.SetBool(IsHiddenAnimatorId, !shouldShow);
      }
    }

    private IEnumerator RushAnimators()
    {
      // After one frame, each active animator is advanced by animationTime, so the transition
      // finishes at once.
      yield return null;
      for (int i = 0; i < animators.Count; i++)
      {
        if (!animators[i].gameObject.activeInHierarchy)
        {
          continue;
        }

        animators[i].Update(animationTime);
      }

      yield return null;
    }

    private bool HasMetMovementThreshold()
    {
      if (!startPointerPosition.HasValue)
      {
        // Without a tracked press, the pointer never counts as having moved.
        return false;
      }

      return Vector3.Distance(startPointerPosition.Value, inputHandler.FocusPosition) > movementThreshold;
    }
  }
}
