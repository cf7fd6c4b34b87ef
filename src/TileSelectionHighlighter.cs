/*
 * Shows a highlight canvas over a selected map rectangle and keeps the selection tied to what the
 * camera can see. The instance that ran Awake last is used by the static Highlight, Hide and
 * ShowDisabledSelectionAnimation calls, which do nothing before any Awake. Showing waits for the
 * highest terrain point under the rectangle, then positions and sizes the canvas, sets the enabled
 * or disabled look, and focuses the camera near the current selection's center unless the camera
 * is locked. Each frame the selection is cleared once its rectangle lies entirely past one edge of
 * the viewport.
 */
using GameClient;
using GameClient.Map;
using GameShared.Map;
using Turbine.Logging;
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System;

public class TileSelectionHighlighter : NotificationMonoBehaviour
{
    /// <summary>
    /// Target of the static entry points, replaced by each later Awake.
    /// </summary>
    private static TileSelectionHighlighter instance;
    private Sprite selectionSprite;
    private IUnityTaskScheduler unityScheduler;
    private MapSelectionModel mapSelectionModel;
    [SerializeField] private float cameraOffsetY = 1f;
    /// <summary>
    /// Reused as the camera focus target. Its serialized value is overwritten before every use.
    /// </summary>
    [SerializeField] private Vector3 cameraOffset;
    [SerializeField] private float cameraOffsetX = 0;
    [SerializeField] private Sprite _enabledSprite;
    [SerializeField] private Sprite _disabledSprite;
    [SerializeField] private GameObject _disabledX;

    #region Properties
    public Sprite SelectionSprite
    {
        get { return selectionSprite; }
        set { SetProperty(ref selectionSprite, value); }
    }
    #endregion

    private IMapLayer terrainLayer;
    /// <summary>
    /// Scratch list handed to every terrain height query; one list is shared by all calls.
    /// </summary>
    private IList<IMapObject> temporaryTileList;
    [SerializeField] private RectTransform canvasTransform;
    private GameCameraDirector cameraDirector;
    /// <summary>
    /// The animator and the X marker read this only when a later highlight finishes. The sprite,
    /// however, changes as soon as ShowDisabledSelectionAnimation runs.
    /// </summary>
    private bool selectionDisabled;

    public static void ShowDisabledSelectionAnimation(bool value)
    {
        if(instance != null)
        {
            instance.SelectionSprite = value ? instance._disabledSprite : instance._enabledSprite;
            instance.ShowDisabledAnimation(value);
        }
    }

    public static void Highlight(MapRect rect)
    {
        if (instance != null)
        {
            instance.ShowCanvas(rect);
        }
    }

    public static void Highlight(MapCoord coord)
    {
        if (instance != null)
        {
            // A single coordinate is shown as a 1 by 1 rectangle at that position.
            instance.ShowCanvas(new MapRect(coord.x, coord.y, 1f, 1f));
        }
    }

    public static void Hide()
    {
        if (instance != null)
        {
            instance.HideCanvas();
        }
    }

    void Awake()
    {
        instance = this;
        // The task scheduler and CombatMapModel services must be registered before Awake. The
        // terrain layer is read once here and kept.
        unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        CombatMapModel combatMapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
        ILayeredMap layeredMap = combatMapModel.LayeredMap;
        terrainLayer = layeredMap.GetLayer(MapLayerType.Terrain);
        temporaryTileList = new List<IMapObject>();
    }

    private void Start()
    {
        canvasTransform.gameObject.SetActive(false);
        // The camera director and selection model are set only in Start, so Update and the
        // ShowCanvas continuation depend on Start having run.
        cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);

        mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
    }

    private void ShowDisabledAnimation(bool value)
    {
        selectionDisabled = value;
    }
    
    private void ShowCanvas(MapRect rect)
    {
        // Nothing moves until the height arrives. Errors raised in this chain are passed to Catch
        // and logged.
        MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(rect, terrainLayer, temporaryTileList).Then(unityScheduler, (height) =>
        {
            // Map x and y become world x and z, and the terrain height becomes world y.
            transform.position = new Vector3(rect.Position.x, height, rect.Position.y);
            canvasTransform.gameObject.SetActive(true);
            // The canvas is sized in map units, so a 2 by 3 rectangle gives a 2 by 3 canvas.
            canvasTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.Width);
            canvasTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.Height);
            Animator animator = GetComponentInChildren<Animator>();
            if(animator != null)
            {
                animator.SetBool("enabled", !selectionDisabled);
            }
            if(_disabledX != null)
            {
                _disabledX.SetActive(selectionDisabled);
            }

            // The focus point comes from the model's current selection, not from the rect passed
            // in. With no selected rect, the callback stops after showing the canvas.
            if (!cameraDirector.IsLocked)
            {
                MapSelectionData mapSelectionData = mapSelectionModel.CurrentSelection;
                if (mapSelectionData == null || !mapSelectionData.SelectedMapRect.HasValue)
                    return;

                MapCoord mapCoord = mapSelectionData.SelectedMapRect.Value.Center;

                // Example: a center of (10, 20) with X offset 0, Y offset 1 and height 4 gives a
                // focus point of (10, 4, 21).
                cameraOffset.x = mapCoord.x + cameraOffsetX;
                cameraOffset.y = height;
                cameraOffset.z = mapCoord.y + cameraOffsetY;

                cameraDirector.AnimationControl.FocusPoint(
                        cameraOffset,
                        -1f,
                        false);
            }
        }).Catch((Exception exception) => {
            Logger.Error("Error showing selection highlight: {0}", exception);
            });
    }

    private void Update()
    {
        if (IsOffScreen())
        {
            // Called every frame, so a selection that scrolls out of view is dropped as soon as it
            // is fully off one edge.
            mapSelectionModel.ClearSelection();
        }
    }

    private bool IsOffScreen()
    {
        MapSelectionData mapSelectionData = mapSelectionModel.CurrentSelection;
        if (mapSelectionData == null || !mapSelectionData.SelectedMapRect.HasValue)
            return false;

        // The corners are projected at height 0, not at the terrain height used for the highlight.
        Vector3 minCorner = new Vector3(mapSelectionData.SelectedMapRect.Value.Min.x, 0, mapSelectionData.SelectedMapRect.Value.Min.y);
        minCorner = cameraDirector.ActiveCamera.WorldToViewportPoint(minCorner);

        Vector3 maxCorner = new Vector3(mapSelectionData.SelectedMapRect.Value.Max.x, 0, mapSelectionData.SelectedMapRect.Value.Max.y);
        maxCorner = cameraDirector.ActiveCamera.WorldToViewportPoint(maxCorner);

        // The rectangle counts as off screen only when both corners are past the same viewport
        // edge. Viewport x values of -0.2 and -0.05 count, while -0.2 and 0.3 do not, because part
        // of the rectangle is still visible.
        return minCorner.x < 0 && maxCorner.x < 0 ||
               minCorner.y < 0 && maxCorner.y < 0 ||
               minCorner.x > 1 && maxCorner.x > 1 ||
               minCorner.y > 1 && maxCorner.y > 1;
    }

    private void HideCanvas()
    {
        // Only the canvas is hidden; the selection model is left unchanged.
        canvasTransform.gameObject.SetActive(false);
    }
}
