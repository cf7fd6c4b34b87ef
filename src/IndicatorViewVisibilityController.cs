/*
 * Fades registered indicators in or out depending on whether they lie within the ground area
 * currently seen by the combat camera. AddIndicatorView checks each new indicator immediately
 * against the last computed bounds. Camera events only mark the state dirty: moves and zooms once
 * their summed deltas pass a threshold, animation completion and teleports right away. Update then
 * recomputes the bounds at most once per frame and rechecks every indicator. Current holds one
 * instance, set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using GameClient.Map;
using System.Collections.Generic;
using GameClient;
using System.Linq;

public class IndicatorViewVisibilityController : MonoBehaviour
{
    public static IndicatorViewVisibilityController Current;

    List<IndicatorFadeTuple> indicatorViews = new List<IndicatorFadeTuple>();

    /// <summary>
    /// The summed zoom must exceed this in either direction before the bounds are recomputed.
    /// </summary>
    const float minZoomDelta = 2.5f;
    const float minMoveDelta = 5f;

    float totalZoomDelta = 0;
    Vector3 totalMoveDelta = Vector3.zero;
    /// <summary>
    /// The bounds start 5 units tall, centred on the first corner, so they extend 2.5 units above
    /// and below it; the other ground corners only add width and depth.
    /// </summary>
    Vector3 boundsSize = new Vector3(0f, 5f, 0f);

    GameCameraDirector combatCameraDirector;
    bool dirty = false;
    Bounds bounds;

    /// <summary>
    /// Number of indicators shown and hidden in the latest pass; both are reset in UpdateBounds.
    /// </summary>
    int drawing = 0;
    int hiding = 0;

    void Awake()
    {
        Current = this;
    }

    void OnDestroy()
    {
        Current = null;
    }

    void Start()
    {
        combatCameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
        combatCameraDirector.TranslationControl.OnCameraMove += OnCameraMove;
        combatCameraDirector.ZoomControl.OnCameraZoom += OnCameraZoom;
        combatCameraDirector.AnimationControl.OnAnimComplete += OnCameraAnimateComplete;
        combatCameraDirector.TranslationControl.OnCameraTeleported += OnCameraTeleported;
        // Computes the initial bounds so that indicators added before any camera event can be
        // classified.
        UpdateBounds();
    }

    public void AddIndicatorView(IndicatorViewBase indicatorView, FadeController fade)
    {
        IndicatorFadeTuple tuple = new IndicatorFadeTuple(indicatorView, fade);
        indicatorViews.Add(tuple);
        UpdateVisibility(tuple);
    }

    public void RemoveIndicatorView(IndicatorViewBase view)
    {
        // Removes only the first matching tuple; breaking right after Remove also stops
        // enumeration of the modified list.
        foreach (IndicatorFadeTuple tuple in indicatorViews)
        {
            if (tuple.indicatorView == view)
            {
                indicatorViews.Remove(tuple);
                break;
            }
        }
    }

    void OnCameraAnimateComplete()
    {
        dirty = true;
    }

    void OnCameraTeleported()
    {
        dirty = true;
    }

    void OnCameraZoom(float delta)
    {
        totalZoomDelta += delta;

        // Example: zoom deltas of 1.0, 1.0 and 0.8 sum to 2.8, which exceeds 2.5, so the view is
        // marked dirty and the sum resets; small zooms that cancel each other out never trigger a
        // recompute.
        if (totalZoomDelta > minZoomDelta || totalZoomDelta < -minZoomDelta)
        {
            dirty = true;
            totalZoomDelta = 0;
        }
    }

    void OnCameraMove(Vector3 delta)
    {
        totalMoveDelta += delta;

        // Movement accumulates as a vector, so back-and-forth moves cancel out; a recompute
        // happens only once the net displacement exceeds 5 units.
        if (Mathf.Abs(totalMoveDelta.magnitude) > minMoveDelta)
        {
            totalMoveDelta = Vector3.zero;
            dirty = true;
        }
    }

    void Update()
    {
        if (dirty)
        {
            // Cleared before recomputing, so several events within one frame cause only one pass.
            dirty = false;
            UpdateBounds();
        }
    }

    void UpdateBounds()
    {
        drawing = 0;
        hiding = 0;

        Camera cam = combatCameraDirector.ActiveCamera;

        // Projects the four viewport corners onto the ground.
        Vector3 bottomLeft = CameraDirectorUtils.ProjectViewportToWorldPoint(cam, Vector2.zero);
        Vector3 bottomRight = CameraDirectorUtils.ProjectViewportToWorldPoint(cam, Vector2.right);
        Vector3 topLeft = CameraDirectorUtils.ProjectViewportToWorldPoint(cam, Vector2.up);
        Vector3 topRight = CameraDirectorUtils.ProjectViewportToWorldPoint(cam, Vector2.one);

        // Bounds are axis-aligned, so the covered area is the box around the projected corners,
        // which can be larger than the region actually on screen.
        bounds = new Bounds(bottomLeft, boundsSize);
        bounds.Encapsulate(bottomRight);
        bounds.Encapsulate(topLeft);
        bounds.Encapsulate(topRight);

        foreach (IndicatorFadeTuple tuple in indicatorViews)
        {
            UpdateVisibility(tuple);
        }
    }

    void UpdateVisibility(IndicatorFadeTuple tuple)
    {
        // Tests the indicator's current transform position, so an indicator that moves without any
        // camera event keeps its last fade state until the next pass.
        if (!bounds.Contains(tuple.indicatorView.transform.position))
        {
            hiding++;
            tuple.fadeController.Fade(false);
        }
        else
        {
            drawing++;
            tuple.fadeController.Fade(true);
        }
    }

    public class IndicatorFadeTuple
    {
        public IndicatorViewBase indicatorView;
        public FadeController fadeController;

        public IndicatorFadeTuple(IndicatorViewBase indicator, FadeController fade)
        {
            indicatorView = indicator;
            fadeController = fade;
        }
    }
}
