/*
 * Pans the camera over the ground plane. A pointer drag moves it so the ground follows the
 * pointer, a release carries the last drag speed on as decaying momentum, and zoom deltas shift it
 * relative to an anchor point. Each Update runs one input handler to set moveVelocity and then
 * trims it to the scene bounds; LateUpdate adds it to the translator's position and raises
 * OnCameraMove. moveVelocity is not cleared after it is applied, so the next frame's handlers see
 * the previous velocity and momentum builds on it. MoveTo places the camera within bounds and
 * raises OnCameraTeleported instead.
 */
using System;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.EventSystems;

namespace GameClient
{
  public class CameraTranslationControl : AbstractCameraControl
  {
    /// <summary>
    /// Tuning for the glide after release. Each frame's movement is momentum times deltaTime times
    /// momentumCoefficient. decelerationCurve is evaluated at momentum magnitude divided by
    /// maximumMomentumVelocity, and gives the fraction of that frame's movement taken off the
    /// momentum.
    /// </summary>
    [Serializable]
    private class MomentumParameters
    {
      public float momentumCoefficient = 25.0f;
      public float maximumMomentumVelocity = 4.0f;
      public AnimationCurve decelerationCurve = new AnimationCurve(new Keyframe(0.0f, 0.05f, 0.5f, 0.5f), new Keyframe(1.0f, 0.5f));
      /// <summary>
      /// Once a frame's movement falls below this magnitude, momentum ends and the camera stops.
      /// </summary>
      public float minimumVelocity { get { return 0.001f; } }
    }

    public delegate void CameraMoveDelegate(Vector3 delta);

    public delegate void CameraStateChangedDelegate(bool isActive);

    public delegate void CameraTeleportedDelegate();

    public CameraMoveDelegate OnCameraMove;

    /// <summary>
    /// Raised with true when a drag starts off UI, and with false on every pointer release,
    /// including releases of presses that never started a drag.
    /// </summary>
    public CameraStateChangedDelegate OnCameraStateChanged;

    public CameraTeleportedDelegate OnCameraTeleported;

    /// <summary>
    /// World-space distance the pointer's ground point must travel from the press point before a
    /// drag starts panning.
    /// </summary>
    private static readonly float MovementThreshold = 0.1f;

    [SerializeField] private MomentumParameters momentumParameters = new MomentumParameters();
    [SerializeField] private CameraTranslator translator = new CameraTranslator();

    /// <summary>
    /// Screen point of the press or of zoom start; having a value is what IsMoving reports.
    /// </summary>
    private Vector3? pointerStartPoint;

    /// <summary>
    /// Screen point at the last frame that produced movement; per-frame drag velocity is measured
    /// from here.
    /// </summary>
    private Vector3 pointerPreviousPoint;

    private Vector3 moveVelocity;

    private Vector3? momentumVelocity;

    /// <summary>
    /// Once true, the threshold test is skipped until release, so slow drags keep panning.
    /// </summary>
    private bool hasMetDeltaThreshold;

    private bool isZooming;

    private Vector3? cameraStartPosition;

    public Vector3 MoveVelocity { get { return moveVelocity; } }

    private ILogger Log { get; set; }

    public ICameraInputHandler InputHandler { get { return controlData.InputHandler; } }

    public Vector3 Position { get { return translator.Position; } }

    public bool IsMoving { get { return pointerStartPoint.HasValue; } }

    protected override void Awake()
    {
      base.Awake();
      Log = LogManager.GetLogger<CameraTranslationControl>();
      // The translator must be bound to the camera before ClampToBounds, which reads its zoom.
      translator.Initialize(ActiveCamera);
      translator.Position = translator.ClampToBounds(this.controlData.SceneBounds, translator.Position);
      cameraStartPosition = translator.Position;

      GameCameraDirector director = GetComponent<GameCameraDirector>();
      if (director != null)
      {
        if (director.ZoomControl != null)
        {
          // Zoom deltas from the zoom control feed OnZoom, so zooming also moves the camera.
          director.ZoomControl.OnCameraZoom += OnZoom;
        }
      }
    }

    private void OnEnable()
    {
      if (controlData.RestoreOnEnable && cameraStartPosition.HasValue)
      {
        translator.Position = cameraStartPosition.Value;
        if (OnCameraMove != null)
        {
          // A zero delta tells listeners the position changed without any per-frame movement.
          OnCameraMove(Vector3.zero);
        }
      }
    }

    private void Update()
    {
      HandleInput();
      // Clamping after input and before LateUpdate keeps the applied position inside the bounds.
      ClampVelocity();
    }

    private void LateUpdate()
    {
      if (moveVelocity.sqrMagnitude <= Mathf.Epsilon)
      {
        return;
      }

      translator.Position += moveVelocity;

      if (OnCameraMove != null)
      {
        OnCameraMove(moveVelocity);
      }

      // Sadly, there's no good non-eventbased way to capture interrupt drags - for some reason, our pointer will lock when this
      // triggers. Trust that this works on desktop and is a no-op otherwise.
      if (InputHandler.GetPointerHeld && !InputHandler.GetPointerUp && isZooming)
      {
        moveVelocity = Vector3.zero;
      }
    }

    public void MoveTo(Vector3 position)
    {
      // Clearing velocity stops a drag or momentum from continuing after the jump.
      moveVelocity = Vector3.zero;
      translator.Position = translator.ClampToBounds(this.controlData.SceneBounds, position);

      if (OnCameraTeleported != null)
      {
        OnCameraTeleported();
      }
    }

    public void MoveTo(MapRect? rect)
    {
      if (rect == null)
      {
        Log.Error("Cannot move camera: Given map rect was null.");
        return;
      }

      // The rect's center becomes the target, with map Y on world z: X=10, Y=20, Width=4, Height=6
      // gives (12, 0, 23).
      var position = new Vector3((rect.Value.X + rect.Value.Width * 0.5f), 0, (rect.Value.Y + rect.Value.Height * 0.5f));
      MoveTo(position);
    }

    private void HandleInput()
    {
      // Only one branch runs per frame, in this order; with several pointers, OnZoom(0) only
      // enters the zoom state and does not move the camera.
      if (InputHandler.GetPointerDown)
      {
        OnPointerDown();
      }
      else if (InputHandler.GetPointerUp)
      {
        OnPointerUp();
      }
      else if (InputHandler.NumberOfPointers > 1)
      {
        OnZoom(0);
      }
      else if (InputHandler.GetPointerMoving)
      {
        OnPointerMove();
      }
      else if (InputHandler.GetPointerHeld)
      {
        OnPointerHeld();
      }
      else
      {
        OnUncontrolled();
      }
    }

    private void OnPointerDown()
    {
      // Presses without a focus position, without an EventSystem, or over UI start no drag, so
      // dragging on UI never pans.
      if (!InputHandler.HasFocusPosition || EventSystem.current == null)
      {
        return;
      }
      else if (CameraDirectorUtils.IsPointerOverUI(InputHandler.FocusPosition))
      {
        return;
      }

      pointerStartPoint = InputHandler.FocusPosition;
      pointerPreviousPoint = InputHandler.FocusPosition;
      moveVelocity = Vector3.zero;
      // Dropping momentum makes a later release derive fresh momentum from the new drag.
      momentumVelocity = null;
      isZooming = false;

      if (OnCameraStateChanged != null)
      {
        OnCameraStateChanged(true);
      }
    }

    private void OnPointerUp()
    {
      hasMetDeltaThreshold = false;
      // moveVelocity is kept, so the final drag velocity becomes momentum on the following
      // uncontrolled frames.
      pointerStartPoint = null;
      isZooming = false;

      if (OnCameraStateChanged != null)
      {
        OnCameraStateChanged(false);
      }
    }

    private void OnPointerMove()
    {
      if (isZooming || !IsMoving)
      {
        return;
      }

      moveVelocity = GetInputVelocity();

      // On a zero result pointerPreviousPoint stays at the press point. When the threshold is
      // first passed, the movement is measured from the press, so no distance below the threshold
      // is lost.
      if (Vector3.zero == moveVelocity)
      {
        return;
      }

      pointerPreviousPoint = InputHandler.FocusPosition;
      hasMetDeltaThreshold = true;
    }

    private void OnPointerHeld()
    {
      if (isZooming)
      {
        return;
      }

      if (!IsMoving)
      {
        // A press that began over UI never sets pointerStartPoint, so the camera keeps gliding on
        // momentum.
        OnUncontrolled();
        return;
      }

      // Holding still stops the camera and leaves no velocity, so releasing afterwards gives no
      // momentum.
      moveVelocity = Vector3.zero;
    }

    private void OnUncontrolled()
    {
      if (moveVelocity == Vector3.zero)
      {
        return;
      }

      HandleMomentum();
    }

    private void OnZoom(float delta)
    {
      // Zoom only moves the camera while a pointer is held; the first call anchors
      // pointerStartPoint at the current focus.
      if (!InputHandler.GetPointerHeld)
      {
        return;
      }

      if (!isZooming)
      {
        isZooming = true;
        pointerStartPoint = InputHandler.FocusPosition;
      }

      if (Mathf.Abs(delta) < Mathf.Epsilon)
      {
        return;
      }

      var zoomLevel = ActiveCamera.orthographic ? ActiveCamera.orthographicSize : ActiveCamera.fieldOfView;
      // Scales by the inverse of the current size or FOV. Size 50 and delta 2.5 give 0.05, so the
      // camera moves 5% of the offset between the anchor's ground point and the screen center's
      // ground point.
      zoomLevel = 1 / zoomLevel * delta;

      var endPoint = new Vector3(ActiveCamera.pixelWidth / 2, ActiveCamera.pixelHeight / 2, 0);
      var endWorldPoint = CameraDirectorUtils.ProjectScreenToWorldPoint(ActiveCamera, endPoint);

      var startWorldPoint = CameraDirectorUtils.ProjectScreenToWorldPoint(ActiveCamera, pointerStartPoint.Value);

      // The move velocity is the opposite of the delta - if we're zooming out, the camera should
      // move toward the center!
      moveVelocity = (endWorldPoint - startWorldPoint) * zoomLevel;
      // OnZoom can run from the zoom control's event outside this component's Update, so it clamps
      // by itself.
      ClampVelocity();
    }

    private Vector3 GetInputVelocity()
    {
      if (InputHandler.GetPointerHeld)
      {
        var currentWorldPoint = CameraDirectorUtils.ProjectScreenToWorldPoint(ActiveCamera, InputHandler.FocusPosition);
        var startWorldPoint = CameraDirectorUtils.ProjectScreenToWorldPoint(ActiveCamera, pointerStartPoint.Value);
        var distanceTraveled = currentWorldPoint - startWorldPoint;

        // Until the threshold is met, the total distance from the press decides; afterwards any
        // movement counts.
        if (!hasMetDeltaThreshold && distanceTraveled.magnitude <= MovementThreshold)
        {
          return Vector3.zero;
        }

        var previousWorldPoint = CameraDirectorUtils.ProjectScreenToWorldPoint(ActiveCamera, pointerPreviousPoint);

        // The camera moves opposite to the pointer, so the ground point under the pointer follows
        // it.
        return previousWorldPoint - currentWorldPoint;
      }

      // Without a held pointer, the input handler's constant velocity is used.
      return InputHandler.GetConstantVelocity();
    }

    private void HandleMomentum()
    {
      if (moveVelocity.sqrMagnitude < Mathf.Epsilon)
      {
        return;
      }

      if (!momentumVelocity.HasValue)
      {
        // Momentum starts from the velocity left at release, capped to maximumMomentumVelocity.
        momentumVelocity = Vector3.ClampMagnitude(moveVelocity, momentumParameters.maximumMomentumVelocity);
      }

      moveVelocity = momentumVelocity.Value * Time.deltaTime * momentumParameters.momentumCoefficient;

      // Worked frame at deltaTime 1/60 with defaults: momentum 4 moves 4×(1/60)×25 ≈ 1.67.
      // Progress 4/4 = 1 gives curve 0.5, so 0.83 is removed and momentum drops to about 3.17. The
      // default curve is lower at smaller progress, so decay slows.
      float decelerationProgress = momentumVelocity.Value.magnitude / momentumParameters.maximumMomentumVelocity;
      decelerationProgress = momentumParameters.decelerationCurve.Evaluate(decelerationProgress);
      Vector3 dampingVelocity = moveVelocity * decelerationProgress;

      // Edge Case - Causes the velocity to go from the movement direction to its negation as a result of the dampening calculation.
      // Even though the calculation is mathematically correct, the expected result requires zeroing out all momentum.
      if (dampingVelocity.magnitude >= momentumVelocity.Value.magnitude)
      {
        momentumVelocity = Vector3.zero;
      }
      else
      {
        momentumVelocity -= dampingVelocity;
      }

      // Prevents feathering of momentum, which would cause the camera to linger slightly after all momentim has ended.
      if (moveVelocity.magnitude < momentumParameters.minimumVelocity)
      {
        moveVelocity = Vector3.zero;
        momentumVelocity = null;
      }
    }

    private void ClampVelocity()
    {
      // Trims velocity so position plus velocity lands inside the bounds: x at 9, bound 10 and
      // velocity 3 give pending 12, clamped to 10, so velocity becomes 1.
      if (moveVelocity == Vector3.zero)
      {
        return;
      }

      var pendingPosition = translator.Position + moveVelocity;
      var clampedPosition = translator.ClampToBounds(this.controlData.SceneBounds, pendingPosition);
      moveVelocity = clampedPosition - translator.Position;
    }
  }
}
