using Turbine.Threading.Deferrable;
using UnityEngine;
using GameShared;
using GameShared.Map;
using GameClient;

/// <summary>
/// Routes mouse and keyboard input to the active tool and records each resulting edit in an
/// undo/redo history. Eraser and placement edits wait for an asynchronous lookup of the objects
/// under the pointer before a command is built.
/// </summary>
internal class ToolManager : MonoBehaviour
{
	#region Static Fields
	private const int RIGHT_MOUSE_BUTTON = 1;
	#endregion

    #region Serialized Fields
    [SerializeField]
    private GameCameraDirector cameraDirector;
    [SerializeField]
    private PlacementToolUI m_placementToolUI;
    #endregion

    #region Private Fields
    /// <summary>
    /// Responsible for tool commands (enqueue, undo, redo, etc.)
    /// </summary>
    private UndoRedoManager commandManager;

    /// <summary>
    /// The tool that's being applied to the mouse click
    /// </summary>
    private ToolType activeTool;

    /// <summary>
    /// The active layer that the tools are modifying 
    /// </summary>
    private MapLayerType activeLayer;

    /// <summary>
    /// This is necessary to find the mouse location
    /// </summary>
    private CameraMouseAndKeyboardInputHandler inputHandler;

    /// <summary>
    /// Keeps track of which tool is making the command about to be enqueued
    /// </summary>
    private ToolType promiseTool;

    //An instance of our brush, eraser, and placer commands
    //These aren't possible without promises
    private BrushTool brush;
    private EraserTool eraser;
    private PlacementTool placer;

    /// <summary>
    /// The currently selected asset to be placed
    /// </summary>
    private DataID m_selectedAssetID = DataID.Invalid;

    //Used to lock out clicking when a promise is outstanding.
    //We don't want the user clicking like crazy in between the start of and the end of the promise
    private bool commandInProgress;
    //Keeps track of the pointer's MapCoord start
    private MapCoord pointerToMapLocation;

    /// <summary>
    /// Whether or not we are allowed to change the Snap To Grid option
    /// </summary>
    private bool m_canChangeSnapToGrid = true;

    #endregion

    #region Constructors
    public ToolManager()
    {
    }
    #endregion

    #region Properties
    public ToolType ActiveTool
    {
        get { return activeTool; }
    }
    public MapLayerType ActiveLayer
    {
        get { return activeLayer; }
    }
    public PlacementToolUI PlacementUI
    {
        get { return m_placementToolUI; }
    }
    #endregion

    #region Unity Methods
    private void Awake()
    {
        // Starts on the Decorator layer with the navigation tool, so a click does nothing until a
        // modifying tool is chosen.
        commandManager = new UndoRedoManager();
        activeLayer = MapLayerType.Decorator;
        activeTool = ToolType.NAVIGATION;


        brush = new BrushTool();
        eraser = new EraserTool();
        placer = new PlacementTool();

        inputHandler = new CameraMouseAndKeyboardInputHandler();
    }
    /// <summary>
    /// Each time a modifying tool is clicked, we save what edits just occurred
    /// by also saving its "opposite" for undo. We also cover redo and fix
    /// the command queue in cases where the user undos an action and then performs
    /// a new action without a redo
    /// </summary>
    private void Update()
    {
        // Note: This doesn't run if ActiveTool != ToolType.PLACEMENT, a form of optimization.
        if (ActiveTool == ToolType.PLACEMENT)
        {
            // Compute position in world.
            Vector3 worldPosition = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, inputHandler.FocusPosition);
            // Render preview at position in world.
            m_placementToolUI.MoveAssetPlacementPreview(m_selectedAssetID, worldPosition);
        }

        //Release locking the camera
        if (Input.GetMouseButtonUp(RIGHT_MOUSE_BUTTON))
           ChangeCameraPanBlocking(false);
        //Keep things safe from the user before the Unity Promise completes
        if (commandInProgress) return;
        // Keyboard shortcuts are also ignored while a lookup is pending, which includes undo, redo
        // and tool changes.
        checkForKeyboardInput();

        //This needs to be in update to prevent other actions from happening once a tool button is clicked
        if (Input.GetMouseButtonDown(RIGHT_MOUSE_BUTTON) && !CameraDirectorUtils.IsPointerOverUI(inputHandler.FocusPosition))
        {
            ChangeCameraPanBlocking(true);
            EnqueueCurrentToolCommand();
        }
    }
    #endregion

    #region Selecting Methods
    /// <summary>
    /// Leaving placement clears the selected asset, so returning to placement places nothing until
    /// an asset is picked again.
    /// </summary>
    public void ChangeTool(ToolType newTool)
    {
        //If the new tool switched to is not placement,
        //then we should disable our asset preview.
        //Additionally, we must reset the Selected Asset to be nothing.
        if (newTool != ToolType.PLACEMENT)
        {
            m_placementToolUI.TurnOffAssetPlacementPreview();
            m_selectedAssetID = DataID.Invalid;
        }

        activeTool = newTool;
    }
    /// <summary>
    /// Terrain forces snapping on and locks the V toggle. Every other layer unlocks it but keeps
    /// whatever snap state was left behind.
    /// </summary>
    public void ChangeLayer(MapLayerType newLayer)
    {
        activeLayer = newLayer;

        // The terrain layer always snaps to the grid.
        if (newLayer == MapLayerType.Terrain)
        {
            if (!m_placementToolUI.SnapToGrid)
            {
                m_placementToolUI.ChangeSnapToGrid();
            }
            m_canChangeSnapToGrid = false;
        }
        else
        {
            m_canChangeSnapToGrid = true;
        }
    }
    /// <summary>
    /// Changes the panning/zooming input handling depending on whether or not a tool is being used
    /// </summary>
    /// <param name="startBlocking">Should we lock the movement?</param>
    private void ChangeCameraPanBlocking(bool startBlocking)
    {
        cameraDirector.LockCameraControl("ToolManager", startBlocking);
    }
    #endregion

    #region Command Methods
    /// <summary>
    /// Begins the promise that sets up a command to be added to the queue
    /// </summary>
    private void BeginToolCommandPromise()
    {
        IMapLayer editableLayer = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(activeLayer);

        if (editableLayer == null)
        {
            Debug.LogError("The selected layer is not editable");
            return;
        }

        // The lock must be set before the deferred call, because the continuation may run on a
        // later frame.
        commandInProgress = true;
        pointerToMapLocation = CameraDirectorUtils.ScreenPtToMapCoord(cameraDirector.ActiveCamera, inputHandler.FocusPosition);

        // A failed lookup releases the lock in Catch. Without that, the tool would stay locked for
        // good.
        editableLayer.GetObjectsAtDeferred(pointerToMapLocation, null)
            .Then(OnToolCommandPromiseCompleted)
            .Catch(exception =>
            {
                Debug.LogException(exception);
                commandInProgress = false;
            });
    }


    /// <summary>
    /// Completes the command promise and gets us ready to add the command to the queue
    /// </summary>
    /// <param name="objsAtPoint">The objects at the pointer's click location</param>
    private void OnToolCommandPromiseCompleted(System.Collections.Generic.IEnumerable<IMapObject> objsAtPoint)
    {
        IToolCommand command = null;

        System.Collections.Generic.List<IMapObject> objsAtPointAsList = System.Linq.Enumerable.ToList(objsAtPoint);
        IMapObject obj = null;

        if (objsAtPointAsList.Count > 0)
        {
            // Only the first object returned at the point is used. An empty result leaves obj
            // null.
            obj = objsAtPointAsList[0];
        }


        switch (promiseTool)
        {
            case ToolType.ERASER:
                command = ProcessEraserInput(obj);
                break;
            case ToolType.PLACEMENT:
                command = ProcessPlacementInput();
                break;
            default:
                break;
        }

        if (command != null)
        {
            commandManager.AddToQueue(command);
        }

        // Runs whether or not a command was produced, so an empty click still unlocks input.
        commandInProgress = false;
    }

    private IToolCommand ProcessEraserInput(IMapObject obj)
    {
        // If there's no object at the click location, return.
        if (obj == null)
        {
            return null;
        }

        return eraser.Execute(activeLayer, obj);
    }

    /// <summary>
    /// Uses the pointer position at completion time, not the click-time pointerToMapLocation, so
    /// the asset lands where the cursor is now.
    /// </summary>
    private IToolCommand ProcessPlacementInput()
    {

        // If there's no asset selected to place, return.
        if (m_selectedAssetID == DataID.Invalid)
        {
            return null;
        }


        // Compute world position for where we should place the asset.
        Vector3 worldPosition = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, inputHandler.FocusPosition);
        // Use that position to determine where to place the asset in the world.
        worldPosition = m_placementToolUI.CalculatePlacementLocation(m_selectedAssetID, worldPosition);

        // Create a MapCoord from that position.
        MapCoord pointerPos = new MapCoord(worldPosition.x, worldPosition.z);

        return placer.Execute(activeLayer, pointerPos, m_selectedAssetID);
    }

    /// <summary>
    /// Enqueues the tool command according to the currently selected tool
    /// </summary>
    private void EnqueueCurrentToolCommand()
    {
        //Even if we're using the eraser, since its commands are recorded as placers, 
        //we rely on the fact that we're setting up a promise command to decide whether to
        //erase or place
        if (activeTool == ToolType.BRUSH)
        {
            // The brush is applied straight away, without a deferred lookup or the in-progress
            // lock.
            commandManager.AddToQueue(brush.Execute(activeLayer,
                new System.Collections.Generic.List<MapCoord> { },
                111111));
        }
        else if (activeTool == ToolType.ERASER)
        {
            promiseTool = ToolType.ERASER;
            BeginToolCommandPromise();
        }
        else if (activeTool == ToolType.PLACEMENT)
        {

            // promiseTool is set before the lookup starts so that the completion handler can
            // choose between erasing and placing.
            promiseTool = ToolType.PLACEMENT;
            BeginToolCommandPromise();
        }
        else if (activeTool == ToolType.NAVIGATION)
        {
            return;
        }
    }
    #endregion

    #region Keyboard Input Checks
    private void checkForKeyboardInput()
    {
        //Tool Picking
        if (Input.GetKeyDown(KeyCode.X))
            ChangeTool(ToolType.NAVIGATION);
        if (Input.GetKeyDown(KeyCode.B))
            ChangeTool(ToolType.BRUSH);
        if (Input.GetKeyDown(KeyCode.E))
            ChangeTool(ToolType.ERASER);
        if (Input.GetKeyDown(KeyCode.C))
            ChangeTool(ToolType.PLACEMENT);

        //Q, R -> these undo/redo
        if (Input.GetKeyDown(KeyCode.Q))
            commandManager.Undo();
        if (Input.GetKeyDown(KeyCode.R))
            commandManager.Redo();

        // These change the settings on whether we are snapping to the grid.
        if (Input.GetKeyDown(KeyCode.V))
        {
            if (m_canChangeSnapToGrid)
            {
                m_placementToolUI.ChangeSnapToGrid();
            }
        }

        //Space + LCtrl will save edits to the map or terrain or whatever is active
        if ((Input.GetKey(KeyCode.Space) && Input.GetKeyDown(KeyCode.LeftControl)) ||
            (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Space)))
        {
            WriteToDisk();
        }

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            ChangeLayer(MapLayerType.Decorator);
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            ChangeLayer(MapLayerType.Terrain);
        }

    }
    #endregion

    #region Misc Methods
    /// <summary>
    /// Tells the current editor to save its edits
    /// </summary>
    private void WriteToDisk()
    {
        Debug.Log("Saving changes to the map");
        MapEditor.CurrentEditor.ModifiableMap.WriteStaticData();
    }
    #endregion

    #region Event Handling Methods
    /// <summary>
    /// Changes the asset being currently placed according to the string passed in from the UI.
    /// </summary>
    /// <param name="assetName">The name of the selected asset</param>
    public void AssetSelected(string assetName)
    {
        m_selectedAssetID = DataID.GetOrCreate(assetName);

        //Update the preview in the placement ui when placement tool is active
        //and we've selected a new asset.
        if (ActiveTool == ToolType.PLACEMENT)
        {
            m_placementToolUI.SelectedAssetChanged(m_selectedAssetID);
        }
    }
    #endregion
}
