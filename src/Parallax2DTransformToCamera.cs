/*
 * Moves this object on the x/z plane to follow the active camera director's position, scaled per
 * axis by m_Speed and shifted by the offsets, with y held at zero. It refreshes on camera moves
 * while active, on teleports and on camera animation updates. It destroys itself if Start finds no
 * active director.
 */
using UnityEngine;

public class Parallax2DTransformToCamera : MonoBehaviour
{
  [SerializeField]
  private Vector2 m_Speed = Vector2.one;

  [SerializeField]
  private float m_ZOffset;

  [SerializeField]
  private float m_XOffset;

  private GameClient.GameCameraDirector cameraDirector;

  private Vector3 positionCache = new Vector3();

  private void Start()
  {
    this.cameraDirector = GameClient.CameraCollectionService.Current.GetActiveCamera<GameClient.GameCameraDirector>();
    if (this.cameraDirector == null)
    {
      Object.Destroy(this);
      return;
    }

    this.cameraDirector.TranslationControl.OnCameraMove += OnMove;
    this.cameraDirector.TranslationControl.OnCameraTeleported += RefreshPosition;
    this.cameraDirector.AnimationControl.OnAnimUpdate += RefreshPosition;

    RefreshPosition();
  }

  private void OnDestroy()
  {
    if (cameraDirector != null)
    {
      this.cameraDirector.TranslationControl.OnCameraMove -= OnMove;
      this.cameraDirector.TranslationControl.OnCameraTeleported -= RefreshPosition;
      this.cameraDirector.AnimationControl.OnAnimUpdate -= RefreshPosition;
    }
  }

  private void OnMove(Vector3 delta)
  {
    if (gameObject.activeInHierarchy)
    {
      RefreshPosition();
    }
  }

  private void RefreshPosition()
  {
    // m_Speed.y scales world z. Speed (0.5, 0.5), x offset 2 and camera x 10 give x 7.
    positionCache.Set(m_XOffset + (this.cameraDirector.transform.position.x * m_Speed.x), 0, m_ZOffset + (this.cameraDirector.transform.position.z * m_Speed.y));
    transform.position = positionCache;
  }
}
