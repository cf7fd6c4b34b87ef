/*
 * A MonoBehaviour that turns camera movement into map areas, marks layers dirty when the area of
 * interest changes, and renders each dirty layer by querying its objects and passing them to that
 * layer's renderer. Awake registers the instance, creates one renderer per layer type and wires
 * the area delegates. Start locates the camera and waits for its first move to the home position.
 * Each Update then recomputes the view area (which cascades into the terrain area, the area of
 * interest and dirty flags), renders the dirty layers, and spends the remaining frame budget on
 * the request, remove and persistent queues that all renderers share. The terrain and initial-load
 * promises resolve from Update once the relevant layers stop rendering.
 */
using UnityEngine;
using GameShared.Map;
using GameClient.Map;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Diagnostics;
using Turbine.Logging;
using GameClient;
using Turbine;
using Turbine.Threading.Tasks;
using Turbine.ComponentModel;

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

public class MapPresenter : MonoBehaviour
{
    /// <summary>
    /// The value passed to the queue is this budget minus the time already spent in the current
    /// Update, so earlier work in the frame shrinks it.
    /// </summary>
    private readonly TimeSpan PersistentQueueTime = TimeSpan.FromMilliseconds(2);

    /// <summary>
    /// The request and remove queues get 10 ms, plus a share that grows with their length, up to 20
    /// ms at 3000 queued actions.
    /// </summary>
    private const int MinRequestQueueTime = 10;
    private const int MaxRequestQueueTime = 20;
    private const int MaxRequestQueueCount = 3000;

    /// <summary>
    /// The area of interest is the view area scaled by these factors around its centre, so objects
    /// just off screen are already loaded.
    /// </summary>
    private static readonly float OverscanHeightFactor = 1.75f;
    private static readonly float OverscanWidthFactor = 2.0f;
    private Stopwatch updateStopwatch = new Stopwatch();
    private TimeConstraint processQueueTimeConstraint = new TimeConstraint();
    private TimeConstraint processPersistentQueueTimeConstraint = new TimeConstraint();

    /// <summary>
    /// (20 - 10) / 3000 ≈ 0.00333 ms per queued action. For example, 1500 queued gives 10 + 5 = 15
    /// ms, and anything over 3000 caps at 20 ms.
    /// </summary>
    private const float RequestQueueInterpolationFactor = (MaxRequestQueueTime - MinRequestQueueTime) / (float)(MaxRequestQueueCount);

    /// <summary>
    /// One record per layer: the latest render promise, whether that render came from a view-area
    /// change, and a list that each query of that layer reuses.
    /// </summary>
    private class LayerRenderingInfo
    {
        private bool lastRenderWasAOIUpdate = false;

        public LayerRenderingInfo(int initialObjectCount)
        {
            // Starts as an already-succeeded promise, so a layer that has never rendered does not
            // count as busy.
            RenderPromise = Promise.Success;

            InitMapObjectList(initialObjectCount);
        }
        public List<IMapObject> MapObjects { get; private set; }
        public IPromise RenderPromise { get; private set; }

        public void OnRender(IPromise renderPromise, bool isAOIUpdate)
        {
            lastRenderWasAOIUpdate = isAOIUpdate;
            RenderPromise = renderPromise;
        }

        /// <summary>
        /// While this returns true, QueryAndRenderLayer re-dirties the layer instead of starting an
        /// overlapping render.
        /// </summary>
        public bool IsRenderingUninterruptible()
        {
            return RenderPromise.IsPending;
        }

        public bool LastRenderWasAOIUpdate()
        {
            return lastRenderWasAOIUpdate;
        }

        private void InitMapObjectList(int count)
        {
            // The count sets only the list's initial capacity; the list may still hold fewer or
            // more objects.
            MapObjects = new List<IMapObject>(count);
        }
    }

    protected Turbine.Logging.ILogger Log { get; set; }

    /// <summary>
    /// Compared with the squared camera displacement, so 36 means a move of 6 world units.
    /// </summary>
    private float positionUpdateThreshold = 36.0f;
    [SerializeField]
    private float scaleUpdateThreshold = 4.0f;

    /// <summary>
    /// World units added on every side of the terrain area, so its width and height each grow by
    /// 16.
    /// </summary>
    private int terrainViewPadding = 8;

    /// <summary>
    /// Scales how far the camera's move velocity shifts the terrain area ahead of the camera.
    /// </summary>
    private static readonly float cameraVelocityTerrainAoIModifier = 1.0f;

    private int cameraWidth, cameraHeight;
    private Vector3 cachedCameraPosition = new Vector3();
    /// <summary>
    /// Overwritten in Start with the camera's current zoom before any comparison is made.
    /// </summary>
    private float cachedCameraScale = -1;

    protected IDictionary<MapLayerType, ILayerRenderer> renderersByLayer;
    /// <summary>
    /// Entries are added lazily, the first time a layer is rendered.
    /// </summary>
    private IDictionary<MapLayerType, LayerRenderingInfo> layerRenderingPromises = new Dictionary<MapLayerType, LayerRenderingInfo>();

    protected GameCameraDirector cameraDirector;
    public GameCameraDirector MapCameraController
    {
        get { return cameraDirector; }
    }

    /// <summary>
    /// All three queues are handed to every renderer in InitLayers. The persistent queue runs every
    /// frame with its 2 ms budget. The request and remove queues take turns in UpdateQueues.
    /// </summary>
    protected IActionQueue persistentUpdateQueue = new CircularActionQueue() { ActionRunner = ActionQueueBase.SafeRunner };
    protected ActionPriorityQueue requestQueue = new ActionPriorityQueue() { ActionRunner = ActionQueueBase.SafeRunner };
    protected ActionPriorityQueue removeQueue = new ActionPriorityQueue() { ActionRunner = ActionQueueBase.SafeRunner };

    private IMapProfiler mapProfiler;
    private Rect viewArea;

    public IPromise TerrainLoadingPromise
    {
        get { return terrainLoadingDeferred.Promise; }
    }

    /// <summary>
    /// Succeeded by OnFirstMoveToHome. The initial-load chain and CheckIfInitialLoadFinished wait
    /// on it.
    /// </summary>
    private Deferred moveToInitialHomeListener = new Deferred();

    /// <summary>
    /// Replaced by TrackNextTerrainRenderDeferred once completed, so each later terrain render can
    /// be tracked with a fresh promise.
    /// </summary>
    private Deferred terrainLoadingDeferred = new Deferred();
    protected IPromise InitialLoadPromise
    {
        get { return initialLoadDeferred.Promise; }
    }
    private Deferred initialLoadDeferred = new Deferred();
    private IDisposable initialTerrainLoadCapture;
    private IDisposable initialLoadCapture;

    public Rect ViewArea
    {
        get { return viewArea; }
        // Changing the view area recomputes the terrain area and then the area of interest. The
        // equality check keeps an unchanged rect from dirtying the layers again.
        private set
        {
            if( viewArea == value )
            { return; }
            viewArea = value;
            UpdateTerrainViewArea();
            UpdateAreaOfInterest();
        }
    }

    public MapRect TerrainViewArea { get; private set; }

    private CombatMapModel MapModel
    {
        get { return ServiceProvider.Current.GetRequiredService<CombatMapModel>(); }
    }

    public MapRect AreaOfInterest
    {
        get { return MapModel.AreaOfInterest; }
        private set
        {
            // Only a real change dirties every layer, which schedules a re-query of all of them on
            // the next RenderDirtyLayers.
            if( MapModel.AreaOfInterest == value )
            { return; }
            MapModel.AreaOfInterest = value;
            DirtyAllLayers();
        }
    }

    public static MapPresenter Current
    {
        // Resolves through the value owner that Awake fills and OnDestroy clears.
        get 
        {
            var owner = ServiceProvider.Current.GetRequiredService<IValueOwner<MapPresenter>>();
            return owner.Value;
        }
    }

    protected ILayeredMap Map
    {
        get { return MapModel.LayeredMap; }
        set { MapModel.LayeredMap = value; }
    }

    private IUnityTaskScheduler Scheduler
    {
        get { return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(); }
    }

    public ILayerRenderer GetLayerRenderer(MapLayerType type)
    {
        return renderersByLayer[type];
    }

    /// <summary>
    /// A layer with no renderer is never rendering. Otherwise the layer is rendering while its
    /// latest promise is pending or while its renderer reports it is not idle.
    /// </summary>
    public bool IsRendering(MapLayerType layer)
    {
        ILayerRenderer renderer;
        if (!renderersByLayer.TryGetValue(layer, out renderer))
        {
            return false;
        }

        LayerRenderingInfo renderingInfo;
        return (layerRenderingPromises.TryGetValue(layer, out renderingInfo) == true && renderingInfo.IsRenderingUninterruptible()) || renderer.IsIdle() == false;
    }

    /// <summary>
    /// While the initial load is pending, every layer counts as rendering for an area-of-interest
    /// update.
    /// </summary>
    public bool IsRenderingForAOIUpdate(MapLayerType layer)
    {
        LayerRenderingInfo renderingInfo;
        return InitialLoadPromise.IsPending || (IsRendering(layer) && layerRenderingPromises.TryGetValue(layer, out renderingInfo) && renderingInfo.LastRenderWasAOIUpdate() == true);
    }

    /// <summary>
    /// If a terrain promise is still pending, callers share it; only a completed one is replaced.
    /// </summary>
    public IPromise TrackNextTerrainRenderDeferred()
    {
        if (terrainLoadingDeferred.Promise.IsCompleted == true)
        {
            terrainLoadingDeferred = new Deferred();
        }
        return TerrainLoadingPromise;
    }

    private bool updateRequests = true;

    /// <summary>
    /// The first queue is flipped each frame, and the second runs only when the first is empty, so
    /// at most one queue is processed per frame. With both non-empty, frame N serves requests and
    /// frame N+1 serves removals.
    /// </summary>
    private void UpdateQueues()
    {
        updateRequests = !updateRequests;

        if (updateRequests)
        {
            if (UpdateRequestQueue() == false)
            {
                UpdateRemoveQueue();
            }
        }
        else
        {
            if (UpdateRemoveQueue() == false)
            {
                UpdateRequestQueue();
            }
        }
    }

    /// <summary>
    /// The same TimeConstraint instance is reset and reused for each call. The budget is reduced by
    /// the time already spent in this Update.
    /// </summary>
    private TimeConstraint CalculateTimeConstraint(ActionPriorityQueue queue)
    {
        var queueTime = TimeSpan.FromMilliseconds(MinRequestQueueTime + RequestQueueInterpolationFactor * Math.Min(queue.Count, MaxRequestQueueCount));
        processQueueTimeConstraint.Reset(queueTime - updateStopwatch.Elapsed);

        return processQueueTimeConstraint;
    }

    public bool UpdateRemoveQueue()
    {
        return UpdateQueue(removeQueue);
    }

    public bool UpdateRequestQueue()
    {
        return UpdateQueue(requestQueue);
    }

    /// <summary>
    /// Returns false for an empty queue so UpdateQueues can give the frame to the other queue
    /// instead.
    /// </summary>
    private bool UpdateQueue(ActionPriorityQueue queue)
    {
        if( queue.Count <= 0 )
        { return false; }

        var timeConstraint = CalculateTimeConstraint(queue);
        queue.Process(timeConstraint);
        return true;
    }

    /// <summary>
    /// The renderers must exist before the area delegates are wired, because both Init methods read
    /// renderersByLayer. UpdateTerrainViewArea runs here only to set an initial terrain area.
    /// </summary>
    protected virtual void Awake()
    {
        Log = LogManager.GetLogger(GetType());
        
        mapProfiler = ServiceProvider.Current.GetService<IMapProfiler>();
        if (mapProfiler != null)
        {
            mapProfiler.Init();
        }

        var mapOwner = ServiceProvider.Current.GetRequiredService<IValueOwner<MapPresenter>>();
        mapOwner.Value = this;

        InitLayers();
        InitAOIForRenderers();
        InitAOIForLayers();

        UpdateTerrainViewArea();
    }

    /// <summary>
    /// Every renderer is attached to this GameObject and shares the same three queues. The
    /// dictionary keys decide which layers DirtyLayer and IsRendering will accept.
    /// </summary>
    protected virtual void InitLayers()
    {
        renderersByLayer = new Dictionary<MapLayerType, ILayerRenderer>
        {
            { MapLayerType.Terrain, gameObject.AddComponent<TerrainRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Decoration, gameObject.AddComponent<DecoRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Poi, gameObject.AddComponent<PoiRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Npc, gameObject.AddComponent<NpcRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Camp, gameObject.AddComponent<CampRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Player, gameObject.AddComponent<PlayerRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.March, gameObject.AddComponent<MarchRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Resource, gameObject.AddComponent<ResourceRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) },
            { MapLayerType.Unknown, gameObject.AddComponent<UnknownRenderer>().Initialize(persistentUpdateQueue, requestQueue, removeQueue) }
        };

        ServiceProvider.Current.GetRequiredService<MapSearchCache>().Updated += MapSearchCache_Updated;
    }

    /// <summary>
    /// A change to the search cache re-renders only the decoration layer.
    /// </summary>
    private void MapSearchCache_Updated(object sender, EventArgs e)
    {
        DirtyLayer(MapLayerType.Decoration);
    }

    /// <summary>
    /// The delegates read the property each time they are called, so later area changes reach the
    /// renderers without rewiring. Terrain is overridden afterwards to use the padded terrain area,
    /// so this order matters.
    /// </summary>
    protected void InitAOIForRenderers()
    {
        foreach (var renderer in renderersByLayer.Values)
        {
            renderer.AreaOfInterest = () => { return AreaOfInterest; };
        }
        renderersByLayer[MapLayerType.Terrain].AreaOfInterest = () => TerrainViewArea;
    }

    protected void InitAOIForLayers()
    {
        // The cast result is dereferenced directly, so the terrain layer must implement
        // ILayeredMapWithAoi.
        var terrainLayer = Map.GetLayer(MapLayerType.Terrain) as ILayeredMapWithAoi;
        terrainLayer.AreaOfInterest = () => TerrainViewArea;
    }

    void Start()
    {
        // A camera already assigned, for example by a subclass, is kept.
        if (cameraDirector == null)
        {
            cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
        }

        // Caching the current camera state makes UpdateViewArea wait for real movement or zoom
        // before recomputing.
        cachedCameraPosition = cameraDirector.TranslationControl.Position;
        cachedCameraScale = cameraDirector.ZoomControl.CurrentZoom;

        cameraDirector.SetBounds(Map.Extents.ToRect());


        var initialHomeMover = cameraDirector.GetComponent<CameraMoveToHomeCoords>();
        if (null == initialHomeMover)
        {
            // Initial loading is gated on this component's completion event, so the map cannot
            // finish its first load without it.
            throw new Exception("No camera move to home script found on CameraDirector! Did we change how we move to the player's home location? If so, please fix Map Presenter to load at the proper time after the camera is ready.");
        }
        initialHomeMover.OnMoveToHomeComplete += OnFirstMoveToHome;
    
        // Failures in the initial load are logged here as well as in HandleInitialLoadException.
        var initialPromise = InitialLoadDeferred();
        initialPromise.Catch(ex =>
        {
            Log.Error("Error: While loading map: {0}", ex);
        });

    }

    /// <summary>
    /// Setting ViewArea recomputes the areas and dirties the layers; rendering at once avoids
    /// waiting for the next Update. Update replaces the view area again only after the camera
    /// crosses a threshold.
    /// </summary>
    public void PreloadArea(MapRect rect)
    {
        ViewArea = rect.ToRect();
        RenderDirtyLayers(viewAreaUpdate: true);
    }

    protected virtual void OnDestroy()
    {
        // The registration is cleared only if it still points to this instance, so a newer
        // presenter is not unregistered.
        if (ServiceProvider.Current != null)
        {
            var mapOwner = ServiceProvider.Current.GetService<IValueOwner<MapPresenter>>();
            if (mapOwner != null && mapOwner.Value == this)
            {
                mapOwner.Value = null;
            }
        }

        if (null != cameraDirector)
        {
            var mover = cameraDirector.GetComponent<CameraMoveToHomeCoords>();
            if (null != mover)
            {
                mover.OnMoveToHomeComplete -= OnFirstMoveToHome;
            }
        }
    }

    /// <summary>
    /// A one-shot handler: it unsubscribes before succeeding the listener, so later home moves do
    /// not touch the load state.
    /// </summary>
    private void OnFirstMoveToHome(object sender, EventArgs args)
    {
        var mover = cameraDirector.GetComponent<CameraMoveToHomeCoords>();
        mover.OnMoveToHomeComplete -= OnFirstMoveToHome;

        moveToInitialHomeListener.Succeed();
    }

    /// <summary>
    /// After the camera reaches home, this recomputes the view area, opens a terrain-tracking
    /// promise, starts the terrain profiling capture, and waits for the render promises that exist
    /// at that moment. Success here does not complete the initial load; CheckIfInitialLoadFinished
    /// does that from Update.
    /// </summary>
    private IPromise InitialLoadDeferred()
    {
        var initialLoadId = mapProfiler.CreateIDIfProfiling<MapPresenter>("Map.Presenter.InitialLoad");
        initialLoadCapture = mapProfiler.CaptureIfProfiling(initialLoadId);

        moveToInitialHomeListener.Promise.ThenWaitFor(() =>
        {
            UpdateViewArea();

            TrackNextTerrainRenderDeferred();

            var initialTerrainLoadId = mapProfiler.CreateIDIfProfiling<MapPresenter>("Map.Presenter.TerrainLoad");
            initialTerrainLoadCapture = mapProfiler.CaptureIfProfiling(initialTerrainLoadId);

            return Deferred.WhenAll(layerRenderingPromises.Values.Select(renderInfo => renderInfo.RenderPromise));
        })
        .Catch(ex =>
        {
            HandleInitialLoadException(ex);
            // Rethrowing keeps the chain failed after initialLoadDeferred has been failed.
            throw ex;
        });

        return InitialLoadPromise;
    }

    private void HandleInitialLoadException(Exception ex)
    {
        Log.Error("Error during initial load: {0}", ex);
        initialLoadDeferred.Fail(ex);
    }

    void Update()
    {
        UpdateProfilerIfAttached();

        // The stopwatch restarts before any frame work, so every queue budget is measured from the
        // start of this Update.
        updateStopwatch.Reset();
        updateStopwatch.Start();

        bool viewAreaUpdate = UpdateViewArea();
        RenderDirtyLayers(viewAreaUpdate);

        UpdateQueues();

        // The persistent queue runs after the request and remove queues, so it gets whatever
        // remains of its 2 ms.
        processPersistentQueueTimeConstraint.Reset(PersistentQueueTime - updateStopwatch.Elapsed);
        persistentUpdateQueue.Process(processPersistentQueueTimeConstraint);

        if (TerrainLoadingPromise.IsPending)
        {
            CheckIfTerrainLoadFinished();
        }

        if (InitialLoadPromise.IsPending)
        {
            CheckIfInitialLoadFinished();
        }
    }

    private void RenderDirtyLayers(bool viewAreaUpdate)
    {
        // The arrays are swapped so that layers dirtied during rendering, such as a busy layer
        // re-dirtied by QueryAndRenderLayer, go into the cleared array and wait for the next call.
        lock (dirtyLayers)
        {
            if (hasDirtyLayers)
            {
                var tmpSwap = dirtyLayers;
                dirtyLayers = layersToRender;
                layersToRender = tmpSwap;

                Array.Clear(dirtyLayers, 0, dirtyLayers.Length);
                hasDirtyLayers = false;
                QueryAndRenderLayers(layersToRender, viewAreaUpdate);
            }
        }
    }

    private void CheckIfTerrainLoadFinished()
    {
        // The profiling capture is disposed only once and set to null, so later terrain loads do
        // not dispose it again.
        if (IsRendering(MapLayerType.Terrain) == false)
        {
            if (initialTerrainLoadCapture != null)
            {
                initialTerrainLoadCapture.Dispose();
                initialTerrainLoadCapture = null;
            }

            terrainLoadingDeferred.Succeed();
        }
    }

    private void CheckIfInitialLoadFinished()
    {
        // Loading is unfinished while the camera has not reached home or while dirty layers still
        // await a render.
        if (moveToInitialHomeListener.Promise.IsPending || hasDirtyLayers)
        {
            return;
        }

        var isLoadComplete = true;
        foreach (var layerType in renderersByLayer.Keys)
        {
            if (IsRendering(layerType))
            {
                isLoadComplete = false;
                break;
            }
        }

        if (isLoadComplete == true)
        {
            if (initialLoadCapture != null)
            {
                initialLoadCapture.Dispose();
                initialLoadCapture = null;
            }
            initialLoadDeferred.Succeed();
        }
    }

    private void UpdateProfilerIfAttached()
    {
        if (mapProfiler != null)
        {
            mapProfiler.Update(Time.deltaTime);
        }
    }

    void OnDrawGizmos()
    {
        // Draws the view area in the XZ plane at height 1, with the Rect's y mapped to world z.
        var offsetHeight = 1.0f;
        var a = new Vector3(ViewArea.xMin, offsetHeight, ViewArea.yMin);
        var b = new Vector3(ViewArea.xMax, offsetHeight, ViewArea.yMin);
        var c = new Vector3(ViewArea.xMin, offsetHeight, ViewArea.yMax);
        var d = new Vector3(ViewArea.xMax, offsetHeight, ViewArea.yMax);

        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(a, b);
        Gizmos.DrawLine(b, d);
        Gizmos.DrawLine(d, c);
        Gizmos.DrawLine(c, a);
    }

    /// <summary>
    /// Returns true only when the camera moved or zoomed past a threshold and the projected rect
    /// differs. Because the ViewArea setter runs, this also updates the areas and dirties the
    /// layers.
    /// </summary>
    bool UpdateViewArea()
    {
        var positionDiffVec = cameraDirector.TranslationControl.Position - cachedCameraPosition;
        var scaleDiffVal = cameraDirector.ZoomControl.CurrentZoom - cachedCameraScale;
        
        if (positionDiffVec.sqrMagnitude >= positionUpdateThreshold || scaleDiffVal >= scaleUpdateThreshold)
        {
            cachedCameraPosition = cameraDirector.TranslationControl.Position;
            cachedCameraScale = cameraDirector.ZoomControl.CurrentZoom;

            cameraWidth = cameraDirector.PixelWidth;
            cameraHeight = cameraDirector.PixelHeight;

            // Screen corners projected to the ground: a is bottom-left, d top-left and c
            // top-right. The rect spans the leftmost x of a and d, c's x, a's z and the larger z
            // of c and d. With a=(0,0), d=(-2,10) and c=(12,10) in x,z, the rect is (-2,0,14,10).
            var a = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, Vector2.zero);
            var d = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, new Vector2(0, cameraHeight));
            var c = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, new Vector2(cameraWidth, cameraHeight));

            var x = Mathf.Min(a.x, d.x);
            var xMax = c.x;
            var y = a.z;
            var yMax = Mathf.Max(c.z, d.z);

            var r = new Rect(x, y, xMax - x, yMax - y);

            if (ViewArea != r)
            {
                ViewArea = r;
                return true;
            }
        }
        return false;
    }

    private Rect tempAOI;
    /// <summary>
    /// For a 10×8 view at (0,0), the area of interest is 20×14 at (-5,-3), which is then clamped to
    /// the map extents. tempAOI is a field reused on every call.
    /// </summary>
    private void UpdateAreaOfInterest()
    {
        tempAOI.width = ViewArea.width * OverscanWidthFactor;
        tempAOI.height = ViewArea.height * OverscanHeightFactor;
        tempAOI.x = ViewArea.x - (tempAOI.width - ViewArea.width) * 0.5f;
        tempAOI.y = ViewArea.y - (tempAOI.height - ViewArea.height) * 0.5f;

        var newAOI = tempAOI.ToMapRect();
        newAOI.ClampToRect(Map.Extents);
        AreaOfInterest = newAOI;
    }

    /// <summary>
    /// With view (10,10,20,20), velocity x=3, z=-1, modifier 1 and padding 8, the terrain area is
    /// X=10+3-8=5, Y=10-1-8=1, W=H=36, then clamped. When cameraDirector is null, no velocity shift
    /// is applied.
    /// </summary>
    private void UpdateTerrainViewArea()
    {
        int doublePadding = 2 * terrainViewPadding;

        MapRect newTerrainViewArea = ViewArea.ToMapRect();
        if (cameraDirector != null)
        {
            // Apply velocity to terrain AOI to preload it for the next render.
            var x = cameraDirector.TranslationControl.MoveVelocity.x * cameraVelocityTerrainAoIModifier;
            var y = cameraDirector.TranslationControl.MoveVelocity.z * cameraVelocityTerrainAoIModifier;
            newTerrainViewArea.X += x;
            newTerrainViewArea.Y += y;
        }

        newTerrainViewArea.X -= terrainViewPadding;
        newTerrainViewArea.Y -= terrainViewPadding;

        newTerrainViewArea.Width += doublePadding;
        newTerrainViewArea.Height += doublePadding;
        newTerrainViewArea.ClampToRect(Map.Extents);
        TerrainViewArea = newTerrainViewArea;
    }

    public void DirtyLayer(MapLayerType type)
    {
        // Layers without a renderer are ignored, so they never set hasDirtyLayers.
        if (!renderersByLayer.ContainsKey(type))
        {
            return;
        }

        lock (dirtyLayers)
        {
            dirtyLayers[(int)type] = true;
            hasDirtyLayers = true;
        }
    }

    private void DirtyAllLayers()
    {
        // Each array index is cast to a layer type; DirtyLayer skips the types that have no
        // renderer.
        for (int i = 0; i < dirtyLayers.Length; ++i)
            DirtyLayer((MapLayerType)i);
    }

    /// <summary>
    /// Both arrays are indexed by the integer value of MapLayerType and sized by the number of its
    /// names.
    /// </summary>
    private bool[] dirtyLayers = new bool[Enum.GetNames(typeof(MapLayerType)).Length];
    private bool[] layersToRender = new bool[Enum.GetNames(typeof(MapLayerType)).Length];
    private bool hasDirtyLayers = false;

    private void QueryAndRenderLayers(bool[] layers, bool isAOIUpdate = false)
    {
        for (int i = 0; i < layers.Length; ++i)
        {
            if( layers[i] == false )
            { continue; }

            QueryAndRenderLayer((MapLayerType)i, isAOIUpdate);
        }
    }

    /// <summary>
    /// A layer whose previous render is still pending is re-dirtied and retried on a later frame
    /// instead of rendering twice at once.
    /// </summary>
    private void QueryAndRenderLayer(MapLayerType layerType, bool isAOIUpdate)
    {
        LayerRenderingInfo layerRenderingInfo = null;
        if (layerRenderingPromises.TryGetValue(layerType, out layerRenderingInfo) == true && layerRenderingInfo.IsRenderingUninterruptible() == true)
        {
            DirtyLayer(layerType);
            return;
        }

        if (null == layerRenderingInfo)
        {
            // We are trying to avoid doing Area calculations every frame.
            // We can assume that the initial MapObject count of the renderer will change when the AOI does,
            // So we cache the initial map object count given from the AOI calculation.
            var initialObjectCount = (int) (Math.Ceiling(AreaOfInterest.Width) * Math.Ceiling(AreaOfInterest.Height));
            layerRenderingInfo = new LayerRenderingInfo(initialObjectCount);
            layerRenderingPromises.Add(layerType, layerRenderingInfo);
        }

        // Errors are logged per layer; the promise that includes the Catch is recorded, so later
        // checks see when the whole chain settles.
        var layerRenderPromise = QueryAndRenderLayerDeferred(layerType, layerRenderingInfo).Catch(ex => HandleException(layerType, ex));
        layerRenderingInfo.OnRender(layerRenderPromise, isAOIUpdate);
    }

    private void HandleException(MapLayerType layerType, Exception ex)
    {
        Log.Error(string.Format("Error presenting {0} layer: {1}", layerType, ex));
    }

    private IPromise QueryAndRenderLayerDeferred(MapLayerType layerType, LayerRenderingInfo renderingInfo)
    {
        ILayerRenderer renderer;
        if (renderersByLayer.TryGetValue(layerType, out renderer) == false)
        {
            return Promise.FromException(new KeyNotFoundException(string.Format("Error: no layer renderer for layer type {0}", layerType)));
        }

        // The query uses the renderer's own area delegate, which is the terrain area for terrain
        // and the area of interest for other layers. It fills the layer's reused object list, then
        // renders the result through the Unity task scheduler.
        return Map.GetLayer(layerType).GetObjectsInAreaDeferred(renderer.AreaOfInterest(), renderingInfo.MapObjects)
                  .ThenWaitFor(Scheduler, objectsInArea => renderer.Render(objectsInArea))
                  .Catch(exception => HandleException(layerType, exception));
    }
}
