/*
 * Shows a two-by-two keep-placement preview on the combat map while the teleport model's mode is
 * active. The preview has per-tile quads tinted valid or invalid, a keep sprite set at terrain
 * height, and cancel/confirm buttons. One-way bindings push the model's mode flag and location
 * into this view's properties, and each write asks the model to check the rect. When the answer
 * still matches the newest selection, the view activates the UI, creating prefabs on first use,
 * and repositions it. Map updates re-run the check, and a panel push, a game-mode transition,
 * cancel or confirm turns the mode off and hides everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameShared.Map;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.Map
{
  public partial class AdvancedTeleportView : NotificationMonoBehaviour
  {
    /// <summary>
    /// Added to each tile's map position; the default shifts each quad half a unit on x and z.
    /// </summary>
    [SerializeField, Tooltip("Offset applied to the valid/invalid tile quads.")]
    Vector3 overlayQuadsOffset = new Vector3(0.5f, 0.0f, 0.5f);

    /// <summary>
    /// Applied before the fixed +1 x, +2 y and -2 z adjustments made in UpdateDisplay.
    /// </summary>
    [SerializeField, Tooltip("Offset applied to the cancel/confirm buttons.")]
    Vector3 overlayButtonsOffset = new Vector3(0.0f, 0.0f, 0.5f);

    [SerializeField, Tooltip("Offset applied to the keep preview.")]
    Vector3 keepPreviewOffset = new Vector3(0.0f, 0.0f, 0.1f);

    /// <summary>
    /// Becomes the keep sprite renderer's sortingOrder in SetUpKeepPreview.
    /// </summary>
    [SerializeField, Tooltip("Rendering/sorting depth for the player keep preview.")]
    int keepPreviewSortingDepth = 101;

    [SerializeField, Tooltip("The color to apply to the keep sprite render. Used to tint or control the alpha value of the keep preview.")]
    Color keepPreviewColor = Color.white;
    
    [SerializeField, Tooltip("The prefab for each valid/invalid tile.")]
    GameObject tileOverlayQuadPrefab;

    [SerializeField, Tooltip("Prefab for the cancel/confirm buttons.")]
    GameObject teleportButtonsPrefab;

    /// <summary>
    /// Buttons are parented to this canvas with worldPositionStays true.
    /// </summary>
    [SerializeField, Tooltip("Reference to the UI canvas. The cancel/confirm buttons get parented to it.")]
    GameObject UICanvas;

    [SerializeField, Tooltip("Reference to the parent for the valid/invalid quads and player keep preview.")]
    GameObject previewParentObject;

    [SerializeField, Tooltip("The material to apply to the quads when over a valid location.")]
    Material assetPreviewMaterialValid;

    [SerializeField, Tooltip("The material to apply to the quads when over an invalid location.")]
    Material assetPreviewMaterialInvalid;

    /// <summary>
    /// Side length in tiles of the checked rect, so KEEP_SIZE * KEEP_SIZE (4) quads are created.
    /// </summary>
    private const int KEEP_SIZE = 2;
    /// <summary>
    /// Used both as the object layer set recursively on the preview and as the sprite sorting layer
    /// name.
    /// </summary>
    private const string KEEP_LAYER_NAME = "UI";

    private Turbine.Logging.ILogger Log;

    private GameObject keepPreview;
    private GameObject teleportButtons;
    /// <summary>
    /// Indexed in step with the tile infos passed to UpdateDisplay.
    /// </summary>
    private IList<GameObject> quadOverlays = new List<GameObject>();
    private const string CONFIRM_BUTTON_NAME = "ConfirmButton";
    private Button confirmButton;

    private AdvancedTeleportModel model;
    /// <summary>
    /// Rect of the most recent validation request; async results for any other rect are dropped.
    /// </summary>
    private MapRect latestSelection;

    private MapSearchCache mapSearchCache;
    private MapSelectionModel mapSelectionModel;

    public BindingsCollection bindingsCollection;

    public static readonly IBindingTarget AdvancedTeleportModeActiveProperty = PropertyBindingTarget.Register<AdvancedTeleportView>("AdvancedTeleportModeActive");
    public static readonly IBindingTarget InputLocationProperty = PropertyBindingTarget.Register<AdvancedTeleportView>("InputLocation");
    
    /// <summary>
    /// The assigned value is not stored; any write only triggers a revalidation, which reads the
    /// flag from the model itself.
    /// </summary>
    public bool AdvancedTeleportModeActive
    {
      set
      {
        if (IsDestroyed) { return; }
        ValidateTeleportLocationAndUpdateUI();
      }
    }

    private MapCoord inputLocation;

    public MapCoord InputLocation
    {
      get { return inputLocation; }
      set
      {
        SetProperty(ref inputLocation, value);
        // Runs after the value is stored so the new rect is built from the new location.
        ValidateTeleportLocationAndUpdateUI();
      }
    }

    void Awake()
    {
      Log = LogManager.GetLogger<AdvancedTeleportView>();

      bindingsCollection = new BindingsCollection(this);
      // These bindings feed the model's mode flag and TeleportLocation into the setters above,
      // which is what drives validation.
      bindingsCollection.SetBinding(AdvancedTeleportModeActiveProperty,
        Binding.Create(ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>(), "AdvancedTeleportModeActive", BindingMode.OneWay));
      bindingsCollection.SetBinding(InputLocationProperty,
        Binding.Create(ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>(), "TeleportLocation", BindingMode.OneWay));

      model = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();

      CombatMapModel combatMapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
      var map = combatMapModel.LayeredMap;
      // Cached once so GetTerrainHeightAtLocation can query tiles without resolving the map again.
      terrainLayer = map.GetLayer(MapLayerType.Terrain);
      // Reused buffer for height queries, cleared before each use.
      temporaryTileList = new List<IMapObject>();

      mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
    }

    void OnEnable()
    {
      // Resolved lazily on first enable and kept, so OnDisable can unsubscribe from the same
      // instance.
      if (mapSearchCache == null)
        mapSearchCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
      mapSearchCache.Updated += OnMapUpdated;
      PanelViewService.Current.PanelViewStack.PropertyChanged += OnPanelPushed;
    }

    void Start()
    {
      // Subscribed in Start and removed in OnDestroy, unlike the OnEnable subscriptions, which
      // OnDisable removes.
      GameModeManager.Current.GameModeTransitionComplete += OnGameModeTransitionComplete;
    }

    /// <summary>
    /// Returns success once prefabs exist; otherwise returns the in-flight promise, so overlapping
    /// requests share one load instead of starting several.
    /// </summary>
    private IPromise InstantiatePrefabsDeferred()
    {
      lock (thisLock)
      {
        if (arePrefabsInstantiated)
        {
          return Promise.Success;
        }

        // A failed load is not reused, so a later call tries again.
        if (pendingInstantiation != null && !pendingInstantiation.IsFailed)
        {
          return pendingInstantiation;
        }

        // Quads and buttons are created only after the keep preview promise succeeds, and the flag
        // then short-circuits every later call.
        pendingInstantiation = InstantiateKeepPreviewDeferred().Then(() =>
        {
          arePrefabsInstantiated = true;
          InstantiateTileOverlays();
          InstantiateButtons();
        });
        return pendingInstantiation;
      }
    }

    protected override void OnDestroy()
    {
      // Any exception while unsubscribing is swallowed so base.OnDestroy still runs.
      try
      {
        PanelViewService.Current.PanelViewStack.PropertyChanged -= OnPanelPushed;
        GameModeManager.Current.GameModeTransitionComplete -= OnGameModeTransitionComplete;
      }
      catch
      { }

      base.OnDestroy();
    }

    private void ValidateTeleportLocationAndUpdateUI()
    {
      if (null == model || !model.AdvancedTeleportModeActive)
      {
        return;
      }

      // The rect starts at the input location; for example (10, 4) checks a 2 by 2 rect at x 10, y
      // 4.
      latestSelection = new MapRect(InputLocation.x, InputLocation.y, KEEP_SIZE, KEEP_SIZE);
      // A separate copy is captured so the callback can compare it with whatever latestSelection
      // holds when the result arrives.
      MapRect currentSelection = new MapRect(latestSelection);

      model.CheckCanTeleportToLocation(latestSelection).Then(tileInfos =>
      {
        if (null == tileInfos)
        {
          Log.Error("CheckCanTeleportToLocation returned null");
          return;
        }

        // Only update the UI if the selection we wanted to check is the latest selection
        if (currentSelection != latestSelection)
        {
          return;
        }

        // Activation may first instantiate the prefabs; UpdateDisplay is chained after it so
        // keepPreview, quads and buttons exist when it runs.
        SetUIActiveDeferred(true)
          .Then(() => { UpdateDisplay(tileInfos); })
          .Catch(exception =>
          {
            Log.Error("Error Updating UI: {0}", exception);
            throw exception;
          });
      });
    }

    /// <summary>
    /// Setting the DataContext to this view lets the prefab's bindings resolve against this view;
    /// the confirm button is found by child name so UpdateDisplay can toggle it.
    /// </summary>
    private void InstantiateButtons()
    {
      if (teleportButtonsPrefab == null)
      {
        Log.Error("Error: no teleport buttons prefab specified.");
        return;
      }

      if (teleportButtons != null)
      {
        Log.Error("Error: attempted to re-instantiate cancel / confirm buttons for Advanced Teleport UI.");
        return;
      }

      teleportButtons = Instantiate(teleportButtonsPrefab, UICanvas.transform, true);
      var bindings = teleportButtons.GetComponent<Bindings>();
      bindings.DataContext = this;

      GameObject confirmButtonGameObj = teleportButtons.transform.FindChild(CONFIRM_BUTTON_NAME).gameObject;
      confirmButton = confirmButtonGameObj.GetComponent<Button>();
    }

    private void InstantiateTileOverlays()
    {
      if (tileOverlayQuadPrefab == null)
      {
        Log.Error("Error: no tile overlay prefab specified.");
        return;
      }

      // Overlays are created only once; a second call logs and leaves the existing quads.
      if (quadOverlays.Count > 0)
      {
        Log.Error("Error: attempted to re-instantiate quad overlays for Advanced Teleport UI.");
        return;
      }

      for (int i = 0; i < KEEP_SIZE * KEEP_SIZE; i++)
      {
        GameObject tileOverlayInst = GameObject.Instantiate(tileOverlayQuadPrefab, previewParentObject.transform, true);
        quadOverlays.Add(tileOverlayInst);
      }
    }

    private bool isActive;
    private bool arePrefabsInstantiated;
    private IPromise pendingInstantiation;
    private object thisLock = new object();

    /// <summary>
    /// Does nothing when the state already matches, or when hiding before anything was created;
    /// otherwise it ensures the prefabs exist, then toggles all of them.
    /// </summary>
    private IPromise SetUIActiveDeferred(bool active)
    {
      if (isActive == active || (!active && !arePrefabsInstantiated))
      {
        return Promise.Success;
      }

      return InstantiatePrefabsDeferred().Then(() =>
      {
        // isActive changes only after instantiation resolves, so two show calls made before then
        // both wait on the shared pending promise.
        isActive = active;

        foreach (var quadOverlayInst in quadOverlays)
        {
          quadOverlayInst.SetActive(active);
        }

        keepPreview.SetActive(active);
        teleportButtons.SetActive(active);
      });
    }

    private void OnPanelPushed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Pushing any panel other than None clears the selection and hides the teleport UI.
      if ((e.PropertyName == "CurrentPanelType") && (((PanelViewStack) sender).CurrentPanelType != PanelType.None))
      {
        mapSelectionModel.ClearSelection(); // make sure any current selection is cleared from teleport
        DisableTeleportUI();
      }
    }

    private void UpdateDisplay(IList<TeleportTileInfo> tileInfos)
    {
      float height = GetTerrainHeightAtLocation(latestSelection);
      // Map x maps to world x and map y to world z; the height is the highest terrain tile under
      // the rect.
      keepPreview.transform.position = new Vector3(InputLocation.x + keepPreviewOffset.x, height + keepPreviewOffset.y, InputLocation.y + keepPreviewOffset.z);

      // Example: input (10, 4), height 1 and the default offset (0, 0, 0.5) give x 11, y 1 raised
      // to 3, and z 4.5 lowered to 2.5.
      Vector3 pos = new Vector3(overlayButtonsOffset.x + InputLocation.x + 1, height + overlayButtonsOffset.y, InputLocation.y + overlayButtonsOffset.z);
      pos.y += 2;
      pos.z -= 2;
      teleportButtons.transform.position = pos;

      // Stays true only if every returned tile is valid.
      bool valid = true;

      // tileInfos is indexed in step with quadOverlays, so it must not have more entries than the
      // four quads.
      for (int i = 0; i < tileInfos.Count; ++i)
      {
        if (!tileInfos[i].isValidForTeleport)
        {
          valid = false;
        }

        Renderer renderer  = quadOverlays[i].GetComponent<Renderer>();
        
        if (renderer)
        { renderer.material = tileInfos[i].isValidForTeleport ? assetPreviewMaterialValid : assetPreviewMaterialInvalid; }

        // Every quad sits at the same height, the highest tile under the rect.
        quadOverlays[i].transform.position =
          new Vector3(tileInfos[i].rect.Position.x + overlayQuadsOffset.x, height + overlayQuadsOffset.y, tileInfos[i].rect.Position.y + overlayQuadsOffset.z);
      }

      // Confirm is clickable only when all tiles are valid.
      confirmButton.interactable = valid;
    }

    private ICommand cancelTeleportCommand;
    public ICommand CancelTeleportCommand
    {
      get
      {
        if (null == cancelTeleportCommand)
        {
          // Created once on first access; cancelling just turns the mode off and hides the UI.
          cancelTeleportCommand = new RelayCommand(arg => { DisableTeleportUI(); });
        }
        return cancelTeleportCommand;
      }
    }

    private void DisableTeleportUI()
    {
      // The model flag is cleared first, so any validation triggered afterwards returns early.
      model.AdvancedTeleportModeActive = false;
      SetUIActiveDeferred(false)
        .Catch(exception =>
        {
          Log.Error("Error Updating UI: {0}", exception);
          throw exception;
        });
    }

    private ICommand confirmTeleportCommand;
    public ICommand ConfirmTeleportCommand
    {
      get
      {
        if (null == confirmTeleportCommand)
        {
          confirmTeleportCommand = new RelayCommand(arg => { OpenTeleportConfirmPanel(); });
        }
        return confirmTeleportCommand;
      }
    }

    /// <summary>
    /// Queues the confirmation panel with the chosen location, then hides the preview.
    /// </summary>
    private void OpenTeleportConfirmPanel()
    {
      PanelOptions panelOptions = new PanelOptions
      {
        panelType = PanelType.AdvancedTeleportConfirm, 
        ModelInitArg = InputLocation
      };

      ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(panelOptions);
      DisableTeleportUI();
    }


    private void OnGameModeTransitionComplete(object sender, EventArgs args)
    {
      // Any completed game-mode transition hides the teleport UI.
      DisableTeleportUI();
    }

    private IList<IMapObject> temporaryTileList;
    private IMapLayer terrainLayer;

    /// <summary>
    /// Returns the highest height among loaded terrain tiles in the rect, or 0 when none are loaded
    /// or all are at or below 0.
    /// </summary>
    private float GetTerrainHeightAtLocation(MapRect location)
    {
      temporaryTileList.Clear();
      // Only tiles that are currently loaded are considered.
      terrainLayer.GetLoadedObjectsInArea(location, temporaryTileList);

      float maxComputedTerrainHeight = 0.0f;
      float candidateHeight = 0.0f;
      foreach (IMapObject terrainTile in temporaryTileList)
      {
        candidateHeight = TerrainTileMetadataTable.GetTileHeight(terrainTile);
        if (candidateHeight > maxComputedTerrainHeight)
        {
          maxComputedTerrainHeight = candidateHeight;
        }
      }

      return maxComputedTerrainHeight;
    }

    private void OnMapUpdated(object sender, MapSearchCacheUpdatedEventArgs e)
    {
      ValidateTeleportLocationAndUpdateUI();
    }

    private void OnDisable()
    {
      // mapSearchCache was set in OnEnable, which always runs before OnDisable.
      mapSearchCache.Updated -= OnMapUpdated;
      PanelViewService.Current.PanelViewStack.PropertyChanged -= OnPanelPushed;
    }

    /// <summary>
    /// Instantiated under the preview parent without worldPositionStays, then recolored and moved
    /// to the UI layer and sorting layer.
    /// </summary>
    private void SetUpKeepPreview(GameObject keepPrefab)
    {
      keepPreview = Instantiate(keepPrefab, previewParentObject.transform);

      // The keep needs to be visible whenever the UI is
      FadeController keepFade = keepPreview.GetComponent<FadeController>();
      
      // FadeController fades its object out on Start when StartFadedOut is set, so it is removed
      // to leave visibility to SetActive.
      if (null != keepFade)
      {
        Destroy(keepFade);
      }

      // Only the TownKeep will have the right layer (so we won't cause the wrong child objects to show
      int layer = LayerMask.NameToLayer(KEEP_LAYER_NAME);
      keepPreview.SetLayerRecursively(layer);

      SpriteRenderer keepSpriteRenderer = keepPreview.GetComponentInChildren<SpriteRenderer>();
      if (null == keepSpriteRenderer)
      {
        Log.Error("Error: could not find a sprite renderer in player keep prefab");
        return;
      }

      // keepPreviewColor can tint the sprite or lower its alpha.
      keepSpriteRenderer.color = keepPreviewColor;
      keepSpriteRenderer.sortingLayerName = KEEP_LAYER_NAME;
      keepSpriteRenderer.sortingOrder = keepPreviewSortingDepth;
    }
  }
}
