/*
 * Renders camp map objects through the shared multi-step pooled renderer. Each camp's prefab name
 * comes from its metadata entry, and every camp loads from one fixed bundle. Each rendered
 * instance passes through a terrain-height step and then a fade step. The metadata table is
 * fetched in Awake, so prefab lookups depend on Awake having run first.
 */
using System.Collections.Generic;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using UnityEngine;

public class CampRenderer : InterruptibleMultiStepRenderer
{
    private MapObjectMetadataTable mapObjectMetadataTable;

    /// <summary>
    /// The settings field is static, so it is initialized before this constructor passes it to the
    /// base class.
    /// </summary>
    private CampRenderer() : base(campSettings)
    {
    }

    protected override void Awake()
    {
        base.Awake();

        mapObjectMetadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();
    }

    protected override GameObject CreatePoolingParent()
    {
        GameObject poolingParentContainer = new GameObject("Camps");

        // worldPositionStays false keeps the new container at zero local offset under this
        // renderer.
        poolingParentContainer.transform.SetParent(this.transform, false);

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

    protected override string GetPrefabName(IMapObject mapObject)
    {
        MapObjectMetadata metadata;
        // A camp type with no metadata entry throws rather than rendering nothing, so every camp
        // type must appear in the table.
        if (!mapObjectMetadataTable.TryGet(mapObject.TypeID, out metadata))
        {
            throw new KeyNotFoundException(string.Format("Camp static data not found for {0}", mapObject.TypeID.Name));
        }

        return metadata.PrefabName.Name;
    }

    protected override string GetBundleName(IMapObject mapObject)
    {
        return "MarchPrefabs";
    }

    private static readonly InterruptiblePooledRenderer.Settings campSettings =
        new InterruptiblePooledRenderer.Settings(
            1,
            1.25f,
            50,
            50,
            2.0f,
            4000,
            150,
            1f,
            300,
            "camp");

}
