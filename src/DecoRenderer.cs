/*
 * Renders decoration objects with the pooled multi-step renderer, but first filters them on a
 * thread-pool task. Render captures the current area of interest and PreProcess rebuilds the
 * objectsToRender set off the main thread. Only after that completes does the base render run on
 * the Unity scheduler, where ShouldRender answers from the set. A deco passes the filter only if
 * its extents lie inside the captured area and no dynamic map layer has loaded objects within
 * those extents.
 */
using GameClient.Map;
using GameShared;
using GameShared.Map;

using System.Collections.Generic;

using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

using UnityEngine;

public class DecoRenderer : InterruptibleMultiStepRenderer
{
    #region Private

    private static readonly InterruptiblePooledRenderer.Settings decoSettings = new InterruptiblePooledRenderer.Settings(
        1,
        1.25f,
        600,
        150,
        2.0f,
        1000,
        7400,
        1f,
        17500,
        "Deco");

    /// <summary>
    /// Shared between the background filter task and ShouldRender; every access takes a lock on the
    /// set itself.
    /// </summary>
    private HashSet<IMapObject> objectsToRender = new HashSet<IMapObject>();

    private ITaskScheduler taskScheduler;

    private IUnityTaskScheduler unityScheduler;

    /// <summary>
    /// Captured at the start of Render so the whole background filter tests against one fixed
    /// rectangle.
    /// </summary>
    private MapRect cachedAoi;

    #endregion

    private DecoRenderer() : base(decoSettings)
    {
    }

    #region Properties
    
    public IEnumerable<IMapLayer>  DynamicLayers { get; private set; }

    #endregion

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();
        this.taskScheduler = ThreadPoolTaskScheduler.Instance;
        this.unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        // Layers are resolved once here, so a layer absent from the map at Awake is never
        // consulted later.
        this.DynamicLayers = this.GetBlockingLayers();
    }

    #endregion

    #region Protected

    protected override GameObject CreatePoolingParent()
    {
        GameObject poolingParentContainer = new GameObject("Deco Pool");

        poolingParentContainer.transform.SetParent(this.gameObject.transform);

        return poolingParentContainer;
    }

    protected override IList<IMapObjectRenderStep> InitSteps()
    {
        return new List<IMapObjectRenderStep>
        {
            new GetTerrainHeightStep(), 
            new FadeStep()
        };
    }

    private IEnumerable<IMapLayer> GetBlockingLayers()
    {
        CombatMapModel decoLayerHolder = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
        ILayeredMap layeredMap = decoLayerHolder.LayeredMap;
        List<IMapLayer> foundLayers = new List<IMapLayer>();

        foreach(MapLayerType layerType in MapUtils.DynamicLayers)
        {
            IMapLayer layer;
            // Missing layers are logged and skipped; if none are found, only the area test decides
            // whether a deco renders.
            if (!layeredMap.TryGetLayer(layerType, out layer))
            {
                Log.Debug($"Layer not found: {layerType}");
                continue;
            }
            foundLayers.Add(layer);
        }
        return foundLayers;
    }

    public override IPromise Render(IEnumerable<IMapObject> mapObjects)
    {
        this.cachedAoi = AreaOfInterest.Invoke();
        return this.PreProcess(mapObjects)
            .ThenWaitFor(this.unityScheduler, () => base.Render(mapObjects));
    }

    private IPromise PreProcess(IEnumerable<IMapObject> mapObjects)
    {
        lock(this.objectsToRender)
        {
                // Cleared synchronously on the calling thread before the filter task starts, so
                // results from the previous Render are not reused.
                this.objectsToRender.Clear();
        }

        return Deferred.Start(this.taskScheduler, () =>
        {
            foreach (IMapObject mapObject in mapObjects)
            {
                if (this.CheckShouldRender(mapObject))
                {
                    lock (this.objectsToRender)
                    {
                        this.objectsToRender.Add(mapObject);
                    }
                }
            }
        });
    }

    protected override bool ShouldRender(IMapObject decoObject)
    {
        lock (this.objectsToRender)
        {
            return this.objectsToRender.Contains(decoObject);
        }
    }

    /// <summary>
    /// Returns true only when the extents are inside the area (within float.Epsilon) and every
    /// dynamic layer has no loaded objects there; for example, a rock overlapping a single loaded
    /// object on any one layer is rejected.
    /// </summary>
    private bool CheckShouldRender(IMapObject decoObject)
    {
        if (!cachedAoi.Contains(decoObject.Extents, float.Epsilon))
        {
            return false;
        }

        try
        {
            foreach (IMapLayer layer in this.DynamicLayers)
            {
                if(!IsBlockedOnLayer(layer, decoObject))
                {
                    return false;
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception during the layer checks is logged and the deco is rendered anyway.
            return this.HandleShouldRenderException(e);
        }

        return true;
    }

    private bool IsBlockedOnLayer(IMapLayer layer, IMapObject decoObject)
    {
        // Only the first element is requested, so the check stops at one hit instead of walking
        // every object in the area.
        return !(layer.GetLoadedObjectsInArea(decoObject.Extents).GetEnumerator().MoveNext());
    }

    private bool HandleShouldRenderException(System.Exception exception)
    {
        Log.Error($"Exception while checking if deco can be rendered: {exception}");
        return true;
    }

    #endregion
}
