/*
 * Panel that shades the screen around a highlighted rectangle using eight edge pieces laid around
 * a center piece, all placed by viewport-fraction anchors. SetHighlightTarget finds a camera that
 * can map the target rect, records its viewport position and shows the panel. Update then follows
 * the target and re-anchors the pieces when it moves. Edge pieces get buttons that hide the panel
 * when the highlight is non-blocking, and Hide clears the target so tracking stops.
 */
using System;
using GameClient;
using UnityEngine;
using UnityEngine.UI;

using Turbine;
using Turbine.Threading.Deferrable;
using System.Collections.Generic;

public class ScreenHighlight : PanelView
{
    public event Action OnShow;
    public event Action OnHide;
    
    public static IPromise<ScreenHighlight> GetOrCreateDeferred()
    {
        // Gets the shared highlight panel from the panel service, creating it if needed, and
        // returns its ScreenHighlight component.
        return PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(GameClient.PanelType.ScreenHighlight)
            .Then(panelView => panelView.GetComponent<ScreenHighlight>());
    }

    [SerializeField]
    private RectTransform bottomLeft;

    [SerializeField]
    private RectTransform left;

    [SerializeField]
    private RectTransform topLeft;

    [SerializeField]
    private RectTransform bottomRight;

    [SerializeField]
    private RectTransform right;

    [SerializeField]
    private RectTransform topRight;

    [SerializeField]
    private RectTransform bottom;

    [SerializeField]
    private RectTransform top;

    [SerializeField]
    private RectTransform center;

    [SerializeField]
    private List<GameObject> centerGOs;

    /// <summary>
    /// SetHighlightCoords activates only the center object whose name equals the chosen value's
    /// name; a value with no same-named object leaves all of them inactive.
    /// </summary>
    public enum HighlightType
    {
        Empty,
        Vignette,
        Gold
    }

    List<UnityEngine.UI.Button> edgeButtons;

    private RectTransform target;
    private Vector2 knownScreenPosition;
    private AbstractCameraDirector targetCamera;
    private bool clickingEdgeHidesHighlight;

    void Awake()
    {
        // Registers with the panel service so GetOrCreateDeferred can find this instance.
        PanelViewService.Current.AddPanel(PanelType.ScreenHighlight, this);

        // Starts hidden, without animation.
        Hide(false);

        AddHideButtonsToEdge();
    }

    private void AddHideButtonsToEdge()
    {
        // Guards against adding buttons and listeners twice.
        if (edgeButtons != null) { return; }
        edgeButtons = new List<Button>();
        // Every direct child except center gets a button, which makes the edge pieces clickable.
        foreach (Transform child in transform)
        {
            if (child == center) { continue; }
            Button b = child.gameObject.GetOrAddComponent<Button>();
            b.onClick.AddListener(OnEdgeClicked);
            edgeButtons.Add(b);
        }
    }

    public override IPromise Show(bool animate = true, Action onDidShow = null)
    {
        return base.Show(animate, onDidShow)
            .Then(() => { if (OnShow != null) OnShow(); });
    }

    public override IPromise Hide(bool animate = true, Action onDidHide = null)
    {
        target = null;
        targetCamera = null;
        return base.Hide(animate, onDidHide)
            .Then(() => { if (OnHide != null) OnHide(); });
    }

    public void SetHighlightTarget(RectTransform rect, HighlightType highlightType, bool blocking)
    {
        target = rect;

        // The Start mode's UI camera is tried first, and the active game camera only if that
        // camera cannot map the rect.
        targetCamera = CameraCollectionService.Current.GetCamera<UICameraDirector>(eGameMode.Start);

        Vector3 leftEdge, rightEdge;
        if (!targetCamera.TryGetViewportCoords(rect, out leftEdge, out rightEdge))
        {
            targetCamera = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();

            if (!targetCamera.TryGetViewportCoords(rect, out leftEdge, out rightEdge))
            {
                // Tracking state is cleared before throwing, so Update does not follow a rect that
                // no camera could place.
                target = null;
                targetCamera = null;
                throw new InvalidOperationException("Failed to locate highlighted object within known cameras.");
            }
        }

        // Stored so Update can tell when the target has moved.
        knownScreenPosition = targetCamera.ActiveCamera.WorldToViewportPoint(rect.position);

        SetHighlightCoords(leftEdge.x, rightEdge.x, leftEdge.y, rightEdge.y, highlightType, blocking);
    }

    public void SetHighlightCoords(float leftEdge, float rightEdge, float bottomEdge, float topEdge, HighlightType highlightType, bool blocking)
    {
        UpdateCoords(leftEdge, rightEdge, bottomEdge, topEdge);

        // This local shadows the target field and holds the highlight type's name.
        string target = highlightType.ToString();
        foreach (GameObject go in centerGOs)
        {
            go.SetActive(go.name.Equals(target, StringComparison.InvariantCulture));
        }

        //Enable hiding when clicking the edge
        clickingEdgeHidesHighlight = !blocking;
 
        // Shows only when hidden, so retargeting an open highlight just moves it.
        if (!IsShowing) { Show(); }
    }

    private void OnEdgeClicked()
    {
        if (clickingEdgeHidesHighlight)
        {
            Hide();
        }
    }

    void Update()
    {
        RefreshFromHighlightTarget();
    }

    private void RefreshFromHighlightTarget()
    {
        if (target == null) { return; }

        // A move of at most Mathf.Epsilon from the last known viewport position skips
        // re-anchoring.
        Vector3 viewPos = targetCamera.ActiveCamera.WorldToViewportPoint(target.position);

        float diff = Vector2.Distance(viewPos, knownScreenPosition);

        if (diff <= Mathf.Epsilon) { return; }

        knownScreenPosition = targetCamera.ActiveCamera.WorldToViewportPoint(target.position);

        Vector3 leftEdge, rightEdge;
        if (!targetCamera.TryGetViewportCoords(target, out leftEdge, out rightEdge))
        {
            // The target can no longer be mapped by its camera, so the highlight is hidden.
            Hide();
        }

        UpdateCoords(leftEdge.x, rightEdge.x, leftEdge.y, rightEdge.y);
    }

    /// <summary>
    /// Inputs are viewport fractions. Example: left 0.4, right 0.6, bottom 0.3, top 0.5 anchors
    /// center to that box. The left pieces then cover x 0 to 0.4 and the right pieces 0.6 to 1,
    /// while top and bottom fill x 0.4 to 0.6 above 0.5 and below 0.3.
    /// </summary>
    private void UpdateCoords(float leftEdge, float rightEdge, float bottomEdge, float topEdge)
    {
        //anchorMin = bottomLeft, anchormax = topRight
        center.anchorMin = new Vector2(leftEdge, bottomEdge);
        center.anchorMax = new Vector2(rightEdge, topEdge);

        //left column
        topLeft.anchorMin = new Vector2(0, topEdge);
        topLeft.anchorMax = new Vector2(leftEdge, 1);

        left.anchorMin = new Vector2(0, bottomEdge);
        left.anchorMax = new Vector2(leftEdge, topEdge);

        // Only the inner corner is set here; the outer anchors of bottomLeft and of topRight
        // (below) keep the values set on the objects.
        bottomLeft.anchorMax = new Vector2(leftEdge, bottomEdge);

        //right column
        topRight.anchorMin = new Vector2(rightEdge, topEdge);

        right.anchorMin = new Vector2(rightEdge, bottomEdge);
        right.anchorMax = new Vector2(1, topEdge);

        bottomRight.anchorMin = new Vector2(rightEdge, 0);
        bottomRight.anchorMax = new Vector2(1, bottomEdge);

        //center column
        bottom.anchorMin = new Vector2(leftEdge, 0);
        bottom.anchorMax = new Vector2(rightEdge, bottomEdge);

        top.anchorMin = new Vector2(leftEdge, topEdge);
        top.anchorMax = new Vector2(rightEdge, 1);
    }
}
