/*
 * Shows an on-screen compass toward TrackingPoint. Each Update measures the distance from the main
 * camera's x and z position to that point. It turns the compass on or off through animator
 * triggers, using two thresholds and a one-unit gap so the compass does not flicker. While the
 * compass is tracking, TrackPoint clamps the pointer inside the canvas, turns the arrow toward the
 * point's screen position, moves the label to the matching side and updates the distance text and
 * meter colour. Start must cache the camera and canvas before the first Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class PoiCompass : MonoBehaviour
{
    [SerializeField, Header("Tracking Settings")]
    [Tooltip("Target vector3 tracking location")]
    private Vector3 m_TrackingPoint = Vector3.zero;
    [SerializeField]
    [Tooltip("Minimum and Maximum Screen buffers for the X axis")]
    private Vector2 m_TrackingExtentsBufferX = Vector2.zero;
    [SerializeField]
    [Tooltip("Minimum and Maximum Screen buffers for the Y axis")]
    private Vector2 m_TrackingExtentsBufferY = Vector2.zero;
    [SerializeField]
    [Tooltip("RectTransform that will translate around the screen within the buffer extents")]
    private RectTransform m_PointerTransform;
    [SerializeField]
    [Tooltip("RectTransform that will rotate towards the specified projected screen position, the child is the arrow image")]
    private RectTransform m_RotatorTransform;
    [SerializeField]
    [Tooltip("Image that represents the color changing sprite around the House Sigil")]
    private Image m_RadialDistanceMeterImage;
    [SerializeField]
    [Tooltip("Text that will display the distance units from the Tracking Point")]
    private Text m_DistanceLabelText;
    [SerializeField]
    [Tooltip("Image that represents the location of the Tracking Point")]
    private Image m_HouseImage;
    [SerializeField]
    [Tooltip("Animator Trigger turn ON visibility of the Compass")]
    private string m_AnimatorTriggerIntro = string.Empty;
    [SerializeField]
    [Tooltip("Animator Trigger turn OFF visibility of the Compass")]
    private string m_AnimatorTriggerOutro = string.Empty;
    [SerializeField]
    [Tooltip("Animator Trigger to send the Label to the higher side of the Compass")]
    private string m_AnimatorTriggerLabelHigh = string.Empty;
    [SerializeField]
    [Tooltip("Animator Trigger to send the Label to the lower side of the Compass")]
    private string m_AnimatorTriggerLabelLow = string.Empty;
    [SerializeField, Header("Compass Animator")]
    private Animator m_PointerAnimator;
    [SerializeField, Header("Distance Settings")]
    [Tooltip("Distance from the Tracking Point that the Compass will turn off visibility")]
    private Vector2 m_DistanceTrackingThreshold = Vector2.zero;
    [SerializeField]
    [Tooltip("Distance measurement string to append to the Label's distance value (i.e. 'km' )")]
    private string m_DistanceMeasurementString = string.Empty;
    [SerializeField]
    [Tooltip("Radial Meter color when the Main Camera is close to the Tracking Point")]
    private Color m_NearColor = Color.white;
    [SerializeField]
    [Tooltip("Radial Meter color when the Main Camera is far away from the Tracking Point")]
    private Color m_FarColor = Color.white;
    [SerializeField]
    [Tooltip("Radial Meter color blending speed from far color to near color")]
    private float m_ColorDistanceBlendSpeed = 1.0f;
    [SerializeField, Header("Distance Label Animator")]
    private Animator m_LabelAnimator;

    private Canvas m_Canvas;
    /// <summary>
    /// Only CompassOn and CompassOff set these two flags, and they set them together, so the flags
    /// always hold the same value.
    /// </summary>
    private bool m_isTracking = false;
    private bool pointerActive = false;
    private Camera m_CameraMain;
    private RectTransform canvasRect;
    /// <summary>
    /// Starts at −1 so the first tracked frame always fires a label trigger; 0 means low and 1
    /// means high.
    /// </summary>
    private int labelPosition;

    public Vector3 TrackingPoint
    {
        set
        {
            m_TrackingPoint = value;
        }
        get
        {
            return m_TrackingPoint;
        }
    }
    public Image HouseImage
    {
        set
        {
            m_HouseImage = value;
        }
        get
        {
            return m_HouseImage;
        }
    }

    void Start()
    {
        // The pointer must sit under a Canvas and a camera tagged MainCamera must exist, or the
        // caching below fails.
        m_Canvas = m_PointerTransform.GetComponentInParent<Canvas>();
        m_CameraMain = Camera.main;
        canvasRect = m_Canvas.GetComponent<RectTransform>();
        labelPosition = -1;
    }

    private void TrackPoint(int _distance)
    {
        Vector2 screenPoint = m_CameraMain.WorldToScreenPoint (TrackingPoint);
        // Converts screen pixels to offsets from the canvas centre and clamps them inside the
        // buffered extents. With a width of 1920 and X buffer (50, −50), x is clamped to [−910,
        // 910], so a screen x of 2000 becomes 1040 and then 910.
        Vector2 constrainedPoint = new Vector2(Mathf.Clamp(screenPoint.x - (canvasRect.rect.width / 2), -(canvasRect.rect.width / 2) + m_TrackingExtentsBufferX.x, (canvasRect.rect.width / 2) + m_TrackingExtentsBufferX.y),
            Mathf.Clamp(screenPoint.y - (canvasRect.rect.height / 2), -(canvasRect.rect.height / 2) + m_TrackingExtentsBufferY.x, (canvasRect.rect.height / 2) + m_TrackingExtentsBufferY.y));
        m_PointerTransform.anchoredPosition = constrainedPoint;
        Vector3 facingTarget = new Vector3(screenPoint.x, screenPoint.y, 0);
        // The forward vector is the raw screen position and the up hint points along +x.
        m_RotatorTransform.rotation = Quaternion.LookRotation (facingTarget, new Vector3(screenPoint.x + 0.1f, screenPoint.y, 0) - facingTarget);
        // A local x angle strictly between 0 and 180 selects the high label side, and any other
        // angle selects the low side. Each trigger fires only when the side changes.
        float localRot = m_RotatorTransform.localEulerAngles.x;
        if (localRot <= 0 || localRot >= 180)
        {
            if (this.labelPosition != 0)
            { 
                m_LabelAnimator.SetTrigger(m_AnimatorTriggerLabelLow);
                this.labelPosition = 0;
            }
        } else {
            if (this.labelPosition != 1)
            {
                m_LabelAnimator.SetTrigger(m_AnimatorTriggerLabelHigh);
                this.labelPosition = 1;
            }
        }

        if (_distance <= m_DistanceTrackingThreshold.y)
        {
            m_DistanceLabelText.text = _distance.ToString() + m_DistanceMeasurementString;
            // Lerp clamps its factor to [0, 1], so distances at or beyond the blend value stay
            // fully at the far colour.
            m_RadialDistanceMeterImage.color = Color.Lerp(m_NearColor, m_FarColor, _distance / m_ColorDistanceBlendSpeed);
        }
    }

    private void Update()
    {
        // The camera's height is replaced by 0, but TrackingPoint's y is used as given.
        float distance = Vector3.Distance(new Vector3(m_CameraMain.transform.position.x, 0, m_CameraMain.transform.position.z), TrackingPoint);

        // With thresholds (10, 500), a compass that is off turns on between 11 and 500. Once on,
        // it turns off at 10 or below, or above 500.
        if(m_isTracking && distance <= m_DistanceTrackingThreshold.x && pointerActive)
        {
            CompassOff();
        }
        else if (!m_isTracking && distance >= m_DistanceTrackingThreshold.x + 1.0f && !pointerActive)
        {
            if(distance <= m_DistanceTrackingThreshold.y)
            {
                CompassOn();
            }
        }
        else if (m_isTracking && distance > m_DistanceTrackingThreshold.y && pointerActive)
        {
            CompassOff();
        }
         
        // Because the off checks run first, TrackPoint only sees distances above x and up to y,
        // truncated to whole units.
        if(m_isTracking)
        {
            TrackPoint ((int)distance);
        }
    }

    private void CompassOn()
    {
        m_isTracking = true;
        pointerActive = true;
        ChangeVisibility( true );
    }

    private void CompassOff()
    {
        m_isTracking = false;
        pointerActive = false;
        ChangeVisibility( false );
    }

    private void ChangeVisibility( bool value )
    {
        if (value == true)
        {
            m_PointerAnimator.SetTrigger(m_AnimatorTriggerIntro);
        }
        else if (value == false)
        {
            m_PointerAnimator.SetTrigger(m_AnimatorTriggerOutro); 
        }
    }
}
