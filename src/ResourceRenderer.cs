/*
 * Renders resource map objects. Each resource's prefab is looked up by TypeID in the resource
 * client data table. Each pass places the object at terrain height and fades it in, then attaches
 * objects from the level-indicator pool and the owner-indicator pool. Pooled instances sit under a
 * "Resource Pool" parent.
 */
using System.Collections.Generic;
using UnityEngine;
using GameClient.Map;
using GameShared.Map;
using GameShared;
using Turbine;

/// <summary>
/// Renders the resources.
/// </summary>
public class ResourceRenderer : InterruptibleMultiStepRenderer
{
    private ResourcesClientDataTable resourcesTable;

    public ResourceRenderer() : base(resourceSettings, null)
    {
    }

    protected override UnityEngine.GameObject CreatePoolingParent()
    {
        var result = new UnityEngine.GameObject("Resource Pool");
        result.transform.SetParent(gameObject.transform);
        return result;
    }

    protected override System.Collections.Generic.IList<IMapObjectRenderStep> InitSteps()
    {
        // Steps are listed in order, so the height and fade steps come before the two indicator
        // attachments.
        return new System.Collections.Generic.List<IMapObjectRenderStep>()
        {
            new GetTerrainHeightStep(),
            new FadeStep(),
            new AttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<LevelIndicatorPool>()),
            new AttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<ResourceOwnerIndicatorPool>())
        };
    }

    protected override void Awake()
    {
        // Base setup runs first; the table is loaded before any GetPrefabName call needs it.
        base.Awake();

        resourcesTable = StaticDataProvider.Get<ResourcesClientDataTable>();
    }

    protected override string GetPrefabName(IMapObject mapObject)
    {
        ResourceClientData data;
        if (!resourcesTable.TryGet(mapObject.TypeID, out data))
        {
            // A resource missing from the table throws instead of using a fallback prefab.
            throw new KeyNotFoundException(string.Format("Resource static data not found for {0}", mapObject.TypeID.Name));
        } 

        return data.Prefab.Name;
    }

    /// <summary>
    /// Static, so it exists before the constructor passes it to base().
    /// </summary>
    private static readonly InterruptiblePooledRenderer.Settings resourceSettings = new InterruptiblePooledRenderer.Settings
    (
        1,
        1.25f,
        750,
        150,
        2.0f,
        3001,
        7500,
        1f,
        18000,
        "resource"
    );
}
