/*
 * Draws a selection highlight over a rectangle of map tiles through a static API that forwards to
 * the single instance set in Awake. ShowCanvas asks for the highest terrain height under the
 * rectangle. On the Unity scheduler it then moves the highlighter there, sizes its canvas to the
 * rectangle, and sets the animator and the disabled marker from the flag stored by
 * ShowDisabledSelectionAnimation. Update clears the current map selection each frame once the
 * selected rectangle lies fully outside the camera view. Start hides the canvas and fetches the
 * camera and selection model that IsOffScreen uses.
 */
using GameClient;
using GameClient.Map;
using GameShared.Map;
using System.Collections.Generic;
using Turbine;
using Turbine.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Turbine.Unity;
using Turbine.Threading.Deferrable;

public class NodeFinderHighlighter : NotificationMonoBehaviour
{
    #region singleton
    /// <summary>
    /// Assigned by the most recent Awake; the static methods do nothing while it is null.
    /// </summary>
    private static NodeFinderHighlighter instance;
    #endregion

    #region data
    private Sprite selectionSprite = null;
    private IUnityTaskScheduler unityScheduler = null;
    private MapSelectionModel mapSelectionModel = null;
    public Sprite SelectionSprite
    {
        get { return selectionSprite; }
        set { this.SetProperty(ref this.selectionSprite, value); }
    }

    [SerializeField]
    private Sprite _enabledSprite;
    [SerializeField]
    private Sprite _disabledSprite;
    [SerializeField]
    private GameObject _disabledX;
    #endregion

    #region public

    /// <summary>
    /// Swaps the sprite and stores the flag, but the animator and marker only pick the flag up on
    /// the next ShowCanvas.
    /// </summary>
    public static void ShowDisabledSelectionAnimation(bool value)
    {
        if (instance != null)
        {
            instance.SelectionSprite = value ? instance._disabledSprite : instance._enabledSprite;
            instance.ShowDisabledAnimation(value);
        }
    }

    public static void Highlight(MapRect rect)
    {
        if (instance != null)
            instance.ShowCanvas(rect);
    }

    /// <summary>
    /// A single tile is shown as a 1x1 rectangle at that coordinate.
    /// </summary>
    public static void Highlight(MapCoord coord)
    {
        if (instance != null)
            instance.ShowCanvas(new MapRect(coord.x, coord.y, 1, 1));
    }

    public static void Hide()
    {
        if (instance != null)
            instance.HideCanvas();
    }

    #endregion

    #region private

    private void Awake()
    {
        instance = this;
        unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        var mapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
        this.terrainLayer = mapModel.LayeredMap.GetLayer(GameShared.Map.MapLayerType.Terrain);
        this.temporaryTileList = new List<IMapObject>();
    }

    private void Start()
    {
        this.canvasTransform.gameObject.SetActive(false);
        cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
        mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
    }

    void ShowDisabledAnimation(bool value)
    {
        selectionDisabled = value;
    }

    private void ShowCanvas(MapRect rect)
    {
        // The height lookup is deferred, and the continuation runs on the Unity scheduler because
        // it touches transforms and GameObjects; temporaryTileList is reused as scratch space on
        // every call.
        MapRenderUtils.GetMaxTerrainHeightAtCenterDeferred(rect, this.terrainLayer, this.temporaryTileList)
            .Then(unityScheduler, (float height) =>
            {
                //set position, aligned to botton-left tile.
                this.transform.position = new Vector3(rect.Position.x, height, rect.Position.y);

                //enable selection
                this.canvasTransform.gameObject.SetActive(true);
                // Tile counts are used directly as canvas sizes, so a 3x2 rectangle gives a canvas
                // 3 wide and 2 high.
                this.canvasTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.Width);
                this.canvasTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.Height);

                //Trigger highlight's animator with correct state
                Animator animator = GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    // The animator's enabled state is the inverse of the disabled flag.
                    animator.SetBool("enabled", !selectionDisabled);
                }
                if (_disabledX != null)
                {
                    _disabledX.SetActive(selectionDisabled);
                }
            })
        .Catch(unityScheduler, (exception) =>
            {
                Logger.Error("Error showing selection highlight: {0}", exception);
            });
    }

    void Update()
    {
        //if highlighter is off-screen - deselect current selection
        if (IsOffScreen())
        {
            mapSelectionModel.ClearSelection();
        }
    }

    /// <summary>
    /// Projects the min and max corners at height 0 into viewport space, where the visible range is
    /// 0 to 1 on each axis. The selection counts as off-screen only when both corners lie past the
    /// same edge. For example, x values of -0.2 and -0.05 give true, while -0.2 and 0.3 give false.
    /// A missing selection or rectangle also gives false.
    /// </summary>
    private bool IsOffScreen()
    {
        MapSelectionData currentSelection = mapSelectionModel.CurrentSelection;
        if (currentSelection == null || !currentSelection.SelectedMapRect.HasValue)
            return false;

        Vector3 point1 = new Vector3(currentSelection.SelectedMapRect.Value.Min.x, 0, currentSelection.SelectedMapRect.Value.Min.y);
        point1 = cameraDirector.ActiveCamera.WorldToViewportPoint(point1);
        Vector3 point2 = new Vector3(currentSelection.SelectedMapRect.Value.Max.x, 0, currentSelection.SelectedMapRect.Value.Max.y);
        point2 = cameraDirector.ActiveCamera.WorldToViewportPoint(point2);
        return point1.x < 0 && point2.x < 0 || point1.y < 0 && point2.y < 0 ||
                point1.x > 1 && point2.x > 1 || point1.y > 1 && point2.y > 1;
    }

    private void HideCanvas()
    {
        this.canvasTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hidden by Start and HideCanvas, and shown and resized by ShowCanvas.
    /// </summary>
    [SerializeField]
    private RectTransform canvasTransform;
    private IMapLayer terrainLayer;
    /// <summary>
    /// Scratch list passed to the terrain height lookup and created once in Awake.
    /// </summary>
    private IList<IMapObject> temporaryTileList;
    private GameCameraDirector cameraDirector;
    /// <summary>
    /// Set by ShowDisabledAnimation and read when the highlight is next shown.
    /// </summary>
    private bool selectionDisabled;
    #endregion
}
