using UnityEngine;
using UnityEngine.EventSystems;
using GameClient;
using GameClient.Map;
using GameShared.Map;
using Turbine;

/// <summary>
/// Used to select a location on map where the player taps.
/// This script is placed on the terrain object and drives the selection of the map node.
/// </summary>
public class MapTerrainSelector : MonoBehaviour, IPointerClickHandler
{   
    public MapPresenter mapPresenter;

    private AdvancedTeleportModel advancedTeleportModel;
    private MapSelectionModel mapSelectionModel;

    /// <summary>
    /// Given in inches and multiplied by screen dpi in Awake, so this holds pixels afterward.
    /// </summary>
    private float MovementThreshold = 0.15f; // threshold in inches to discriminate between taps and drag gestures
    private ICameraInputHandler inputHandler;
    bool isPointerDown = false;

    public MapTerrainSelector()
    {

    }

    public void Awake()
    {
        // At 320 dpi the threshold becomes 48 pixels. An unknown dpi (0) counts as 160.
        MovementThreshold *= Screen.dpi > 0f ? Screen.dpi : 160f;

        advancedTeleportModel = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();
        mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();

        CombatMapModel mapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
        {
            return;
        }
        // The collider spans the whole map with zero height so any point on the map can receive
        // clicks.
        box.center = new Vector3(mapModel.MapExtents.Center.x, 0.0f, mapModel.MapExtents.Center.y);
        box.size = new Vector3(mapModel.MapExtents.Width, 0.0f, mapModel.MapExtents.Height);
    }

    void Start()
    {
        // get the edge pan handler
        GameCameraDirector camera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
        inputHandler = camera.EdgeControl.InputHandler;
    }

    bool IsWithinTapThreshold(PointerEventData eventData)
    {
        return Vector2.Distance(eventData.pressPosition, eventData.position) < MovementThreshold;
    }

    /// <summary>
    /// Handle input to manage tap state.
    /// Necessary to allow FPC improved flicking gesture handling.
    /// This handler doesn't know about the EdgeControl's isMoved state.
    /// </summary>
    void HandleInput()
    {
        if (EventSystem.current == null)
        {
            return;
        }

        if (!isPointerDown)
        {
            if (inputHandler.GetPointerDown)
            {
                if (CameraDirectorUtils.IsPointerOverUI(inputHandler.FocusPosition))
                {
                    return;
                }

                isPointerDown = true;
            }
            
        }
        else
        {
            // Pointer-down state ends when the pointer is neither held nor just released, and
            // whenever a multi-touch gesture starts.
            if (!inputHandler.GetPointerHeld && !inputHandler.GetPointerUp)
            {
                isPointerDown = false;
            }
            if(inputHandler.NumberOfPointers > 1)
            {
                isPointerDown = false;
            }
        }       

    }
    
    public void Update()
    {
        HandleInput();
        UpdateTeleport();
    }

    #region Point

    public void OnPointerClick(PointerEventData eventData)
    {
        HandleInput(); // This works in a base Unity Event system class
        if (advancedTeleportModel == null || mapSelectionModel == null)
        { 
            return;
        }

        if (!IsWithinTapThreshold(eventData))
        {
            return;
        }

        // Clicks whose press began over UI never set isPointerDown, so they are ignored here.
        if (!isPointerDown)
        {
            return;
        }

        // Uses the press position, not the release one, to pick the tile.
        MapCoord? hitPosition = GetHitLocation(eventData.pressPosition);
        if (!hitPosition.HasValue) 
        { 
            return; 
        }

        if (advancedTeleportModel.AdvancedTeleportModeActive)
        {
            advancedTeleportModel.TeleportLocation = hitPosition.Value;
        }
        else
        {
            mapSelectionModel.SetLocationFromInput(hitPosition.Value);
        }
    }
    #endregion Point

    #region Teleport

    void UpdateTeleport()
    {
        if (!isPointerDown)
        {
            return;
        }

        if(!inputHandler.GetPointerMoving)
        {
            return;
        }

        // Dragging only updates the teleport target while teleport mode is active; normal
        // selection happens only on click.
        if (advancedTeleportModel == null || !advancedTeleportModel.AdvancedTeleportModeActive)
        {
            return;
        }

        MapCoord? hitPosition = GetHitLocation(inputHandler.FocusPosition);
        if (hitPosition.HasValue)
        {
            advancedTeleportModel.TeleportLocation = hitPosition.Value;
        }        
    }
    #endregion Teleport

    #region Shared
    private MapCoord? GetHitLocation(Vector2 pressPosition)
    {        
        TerrainRenderer renderer = mapPresenter.GetLayerRenderer(MapLayerType.Terrain) as TerrainRenderer;

        //get terrain tile
        GameObject touchedGO = renderer.GetTerrainTile(mapPresenter.MapCameraController.ActiveCamera, pressPosition);
        if (touchedGO != null)
        {
            // Tile x and z become the map coordinate because the map lies in the XZ plane.
            return new MapCoord(touchedGO.transform.position.x, touchedGO.transform.position.z);
        }
        return null;
    }
    #endregion Shared
}
