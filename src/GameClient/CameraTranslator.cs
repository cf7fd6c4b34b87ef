/*
 * Owns the transform the camera moves and clamps candidate positions to a scene rectangle on the
 * x/z plane. The rectangle is inset by gutters sized from the camera's ground footprint, so the
 * camera is held back from the edges. Gutters are recomputed only when the orthographic size or
 * field of view differs from the one seen at the last clamp. Initialize must run before Position
 * or ClampToBounds.
 */
using System;
using UnityEngine;

namespace GameClient
{
  [Serializable]
  public class CameraTranslator
  {
    [SerializeField]
    protected Transform target;

    private Camera currentCamera;

    /// <summary>
    /// Offset added to the rect's minimum edges; its x pairs with rect x, and its y with world z.
    /// </summary>
    private Vector2 bottonLeftGutter = Vector2.zero;

    private Vector2 topRightGutter = Vector2.zero;

    private Vector2 cameraDelta;

    private float lastZoomSize;

    public Vector3 Position
    {
      get { return target.position; }
      set { target.position = value; }
    }

    public void Initialize(Camera currentCamera)
    {
      this.currentCamera = currentCamera;

      // Without an assigned target, the camera's own transform is moved.
      if (target == null)
      {
        this.target = currentCamera.transform;
      }
    }

    public Vector3 ClampToBounds(Rect bounds, Vector3 pendingNewPosition)
    {
      float zoomSize = currentCamera.orthographic ? currentCamera.orthographicSize : currentCamera.fieldOfView;

      // lastZoomSize starts at zero, so the first clamp with a nonzero zoom computes gutters.
      if (zoomSize != lastZoomSize)
      {
        lastZoomSize = zoomSize;
        UpdateGutter();
      }

      // If the bounds are narrower than the footprint, the max check runs last and wins: xMin 0,
      // xMax 10 and gutters 6 and -6 send x=5 first to 6, then to 4.
      if (pendingNewPosition.x < bounds.xMin + bottonLeftGutter.x)
      {
        pendingNewPosition.x = bounds.xMin + bottonLeftGutter.x;
      }

      if (pendingNewPosition.x > bounds.xMax + topRightGutter.x)
      {
        pendingNewPosition.x = bounds.xMax + topRightGutter.x;
      }

      if (pendingNewPosition.z < bounds.yMin + bottonLeftGutter.y)
      {
        pendingNewPosition.z = bounds.yMin + bottonLeftGutter.y;
      }

      if (pendingNewPosition.z > bounds.yMax + topRightGutter.y)
      {
        pendingNewPosition.z = bounds.yMax + topRightGutter.y;
      }

      return pendingNewPosition;
    }

    private void UpdateGutter()
    {
      if (currentCamera.orthographic)
      {
        // Uses half-height along z and half-width along x. Size 5 and aspect 1.6 give gutters (8,
        // 5) and (-8, -5), so bounds 0..100 by 0..50 allow x 8..92 and z 5..45.
        bottonLeftGutter.y = currentCamera.orthographicSize;
        bottonLeftGutter.x = currentCamera.aspect * bottonLeftGutter.y;
        topRightGutter.y = -currentCamera.orthographicSize;
        topRightGutter.x = currentCamera.aspect * topRightGutter.y;
      }
      else
      {
        // Update gutters by performing 3 raytraces, one for each corner of the camera screen, to get the shape of the trapezoid in world space
        Ray ray = currentCamera.ScreenPointToRay(new Vector3(0, 0));
        float enter;
        CameraDirectorUtils.GroundPlane.Raycast(ray, out enter);
        Vector3 bottomLeft = ray.origin + (ray.direction * enter);
        Vector3 screenCorner = new Vector3(currentCamera.pixelWidth, currentCamera.pixelHeight);
        ray = currentCamera.ScreenPointToRay(screenCorner);
        CameraDirectorUtils.GroundPlane.Raycast(ray, out enter);
        Vector3 topRight = ray.origin + (ray.direction * enter);

        ray = currentCamera.ScreenPointToRay(screenCorner / 2);
        CameraDirectorUtils.GroundPlane.Raycast(ray, out enter);
        Vector3 centerPoint = ray.origin + (ray.direction * enter);
        var groundedPosition = new Vector3(target.position.x, 0, target.position.z);
        // A tilted camera's ground position lies away from the center's ground hit; cameraDelta
        // shifts both gutters by that offset.
        var delta = groundedPosition - centerPoint;
        cameraDelta = new Vector2(delta.x, delta.z);

        // On each axis, the larger corner offset from the center point is used as the half-extent.
        var trapezoid2D = 2 * new Vector2(Mathf.Max(topRight.x - centerPoint.x, bottomLeft.x - centerPoint.x), Mathf.Max(topRight.z - centerPoint.z, bottomLeft.z - centerPoint.z));
        bottonLeftGutter = trapezoid2D / 2 + cameraDelta;
        topRightGutter = (-trapezoid2D / 2) + cameraDelta;
      }
    }
  }
}
