/*
 * Turns zoom input into changes of the camera's orthographic size or field of view, held within
 * minZoom..maxZoom; a larger value means zoomed out. Near each limit, input is damped inside the
 * elastic distances, and with no input the zoom eases back into the free range. Update sets
 * zoomVelocity and clamps it; LateUpdate applies it, raises OnCameraZoom and resets it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient
{
  public class CameraZoomControl : AbstractCameraControl
  {
    public delegate void CameraZoomDelegate(float delta);

    public CameraZoomDelegate OnCameraZoom;

    [SerializeField]
    private float minZoom = 20f;

    [SerializeField]
    private float maxZoom = 75f;

    [SerializeField]
    private float sensitivity = 0.05f;

    [SerializeField]
    private AnimationCurve elasticCurve = AnimationCurve.Linear(0, 0, 1, 1);

    [SerializeField]
    private float farElasticDistance = 15f;

    [SerializeField]
    private float closeElasticDistance = 8f;

    [SerializeField]
    private float recoilSpeed = 2.5f;

    private float zoomVelocity;

    /// <summary>
    /// Captured in Start, but OnEnable runs before Start on the first enable, so only later enables
    /// restore it.
    /// </summary>
    private float? cameraStartZoom;

    private CameraZoomer zoomer = new CameraZoomer();

    public ICameraInputHandler InputHandler { get { return controlData.InputHandler; } }

    public float CurrentZoom { get { return zoomer.CurrentZoom; } }

    public float MinFreeZoom { get { return minZoom + closeElasticDistance; } }

    public float MaxFreeZoom { get { return maxZoom - farElasticDistance; } }

    protected override void Awake()
    {
      base.Awake();
      zoomer.Initialize(ActiveCamera);
    }

    protected void Start()
    {
      cameraStartZoom = zoomer.CurrentZoom;
    }

    private void OnEnable()
    {
      if (controlData.RestoreOnEnable && cameraStartZoom.HasValue)
      {
        zoomer.CurrentZoom = ClampZoom(cameraStartZoom.Value);
        if (OnCameraZoom != null)
        {
          OnCameraZoom(zoomVelocity);
        }
      }
    }

    private void Update()
    {
      HandleInput();
      ClampVelocity();
    }

    private void LateUpdate()
    {
      if (zoomVelocity == 0)
      {
        return;
      }

      zoomer.CurrentZoom += zoomVelocity;

      if (OnCameraZoom != null)
      {
        OnCameraZoom(zoomVelocity);
      }

      zoomVelocity = 0;
    }

    public void SetZoom(float zoomLevel)
    {
      zoomer.CurrentZoom = ClampZoom(zoomLevel);

      if (OnCameraZoom != null)
      {
        OnCameraZoom(zoomVelocity);
      }

      // Clearing keeps LateUpdate from adding a stale change on top of the level just set.
      zoomVelocity = 0;
    }

    private void HandleInput()
    {
      if (!InputHandler.HasFocusPosition || EventSystem.current == null)
      {
        OnUncontrolled();
        return;
      }

      if (InputHandler.ZoomSpeed != 0)
      {
        // Zoom input while the pointer is over UI is ignored unless a change is already pending.
        if (zoomVelocity == 0 && CameraDirectorUtils.IsPointerOverUI(InputHandler.FocusPosition))
        {
          return;
        }

        OnZoom();
      }
      else if (InputHandler.GetPointerHeld)
      {
        OnHeld();
      }
      else
      {
        OnUncontrolled();
      }
    }

    private void OnZoom()
    {
      // Positive ZoomSpeed lowers the size or FOV, which zooms in: ZoomSpeed 10 with sensitivity
      // 0.05 gives -0.5.
      zoomVelocity = -InputHandler.ZoomSpeed * sensitivity;
      ApplyElasticCoefficient();
    }

    private void OnHeld()
    {
      // A held pointer without zoom input holds the zoom still and suppresses recoil.
      zoomVelocity = 0;
    }

    private void OnUncontrolled()
    {
      HandleRecoil();
    }

    private float CalculateElasticInterpolationValue()
    {
      var currentZoom = zoomer.CurrentZoom;

      if (currentZoom < MinFreeZoom)
      {
        // Defaults give a free range of 28..60. Below it, zoom 24 yields 0.5 and zoom 20 yields 1;
        // above it, 67.5 yields 0.5.
        return 1.0f - (currentZoom - minZoom) / (MinFreeZoom - minZoom);
      }
      else if (currentZoom > MaxFreeZoom)
      {
        return (currentZoom - MaxFreeZoom) / (maxZoom - MaxFreeZoom);
      }

      return 0;
    }

    private void ApplyElasticCoefficient()
    {
      var interpValue = CalculateElasticInterpolationValue();
      // Damping applies in either direction; at a limit the linear curve gives 0, which is floored
      // to 0.05.
      if ((interpValue > 0) && (interpValue <= 1))
      {
        float elasticCoefficient = Mathf.Max(0.05f, 1.0f - elasticCurve.Evaluate(interpValue));
        zoomVelocity *= elasticCoefficient;
      }
    }

    private void HandleRecoil()
    {
      var currentZoom = zoomer.CurrentZoom;
      if (zoomer.CurrentZoom < MinFreeZoom)
      {
        // Eases a fraction deltaTime×recoilSpeed toward the free edge: zoom 24, deltaTime 0.02 and
        // recoilSpeed 2.5 move it to 24.2. Inside the free range the velocity is zero.
        currentZoom = Mathf.Lerp(zoomer.CurrentZoom, MinFreeZoom, Time.deltaTime * recoilSpeed);
      }
      else if (zoomer.CurrentZoom > MaxFreeZoom)
      {
        currentZoom = Mathf.Lerp(zoomer.CurrentZoom, MaxFreeZoom, Time.deltaTime * recoilSpeed);
      }

      zoomVelocity = currentZoom - zoomer.CurrentZoom;
    }

    private void ClampVelocity()
    {
      if (zoomVelocity == 0)
      {
        return;
      }

      var pendingZoom = zoomer.CurrentZoom + zoomVelocity;
      var clampedZoom = ClampZoom(pendingZoom);
      // Zoom 74 with velocity 3 pends 77, which is clamped to 75, so velocity becomes 1.
      zoomVelocity += clampedZoom - pendingZoom;
    }

    private float ClampZoom(float pendingZoom)
    {
      return Mathf.Clamp(pendingZoom, minZoom, maxZoom);
    }
  }
}
