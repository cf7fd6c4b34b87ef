/*
 * Links a minimap image to the game camera. While the pointer is held down inside the minimap's
 * rect, each frame moves the reticle to the pointer's local position and moves the camera to the
 * matching x/z point. Otherwise the reticle follows the camera's x/z position. The reticle is also
 * scaled from the camera zoom each frame.
 */
using GameClient;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToolsMiniMap : MonoBehaviour
{

    #region Serialized Fields
    [SerializeField]
    private RectTransform m_miniMapReticleTransform;
    [SerializeField]
    private Transform m_cameraTransform;
    #endregion

    #region Private Fields
    private RectTransform m_mapTransform;
    private bool m_isPointerDown;
    private GameCameraDirector cameraDirector;
    #endregion

    #region Constructors
    public ToolsMiniMap()
    { }
    #endregion

    #region Unity Methods
    void Start()
    {
        cameraDirector = m_cameraTransform.GetComponent<GameCameraDirector>();

        m_mapTransform = GetComponent<RectTransform>();
        RawImage image = GetComponent<RawImage>();
        Rect temp = m_mapTransform.rect;
        temp.Set(m_mapTransform.rect.x, m_mapTransform.rect.y, image.texture.width, image.texture.height);
    }

    void Update()
    {
        if (m_isPointerDown && IsWithinArea())
        {
            Vector2 pointerPos = Input.mousePosition;
            Vector3 localCoords = m_mapTransform.InverseTransformPoint(pointerPos);
            m_miniMapReticleTransform.localPosition = localCoords;
            // Local x and y become world x and z with y fixed at 0, so one minimap local unit is
            // treated as one world unit.
            cameraDirector.TranslationControl.MoveTo(new Vector3(localCoords.x, 0 ,localCoords.y));
        }
        else
        {
            Vector3 cameraPos = cameraDirector.TranslationControl.Position;
            // The camera's world x and z go into the reticle's local x and y, the reverse of the
            // mapping used while dragging.
            m_miniMapReticleTransform.localPosition = new Vector3(cameraPos.x, cameraPos.z, 0f);
        }

        // NOTE: The '10x' number is because the camera's zoom tops out at 10.
        //      The size of the minimap's viewbox should be '10' at 10x zoom
        m_miniMapReticleTransform.localScale = new Vector3(
            cameraDirector.ZoomControl.CurrentZoom * 0.1f, 
            cameraDirector.ZoomControl.CurrentZoom * 0.1f,
            1f);
    }
    #endregion

    #region Event Handling
    public void OnPointerUp(BaseEventData eventData)
    {
        m_isPointerDown = false;
    }

    public void OnPointerDown(BaseEventData eventData)
    {
        // A press outside the rect never starts dragging. After a press inside, dragging pauses
        // while the pointer is outside and resumes if it comes back before OnPointerUp clears the
        // flag.
        m_isPointerDown = IsWithinArea();
    }
    #endregion

    #region Misc Methods
    private bool IsWithinArea()
    {
        Vector2 pointerPos = Input.mousePosition;

        // The screen-space mouse position is passed in as a world point and converted to local
        // space, so it can be tested against the rect, which is in local coordinates.
        pointerPos = m_mapTransform.InverseTransformPoint(pointerPos);
        return m_mapTransform.rect.Contains(pointerPos);
    }
    #endregion
}
