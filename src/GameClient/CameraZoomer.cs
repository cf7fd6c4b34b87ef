/*
 * Reads and writes the camera's zoom as orthographicSize for orthographic cameras and fieldOfView
 * otherwise; Initialize must be called before CurrentZoom.
 */
using UnityEngine;

namespace GameClient
{
  public class CameraZoomer
  {
    private Camera currentCamera;

    public void Initialize(Camera currentCamera)
    {
      this.currentCamera = currentCamera;
    }

    public float CurrentZoom
    {
      get { return currentCamera.orthographic ? currentCamera.orthographicSize : currentCamera.fieldOfView; }
      set
      {
        if (currentCamera.orthographic)
        {
          currentCamera.orthographicSize = value;
        }
        else
        {
          currentCamera.fieldOfView = value;
        }
      }
    }
  }
}
