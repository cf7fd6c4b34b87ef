using UnityEngine;
using GameShared.Map;
using GameShared;
using GameShared.MapGeneration;
using System;
using GameClient;
using Turbine.Threading.Deferrable;

/// <summary>Shows previews of assets while they are being placed on the map.</summary>
public class PlacementToolUI : MonoBehaviour
{
    /// <param name="m_assetPreviewRoot">Keeps track of the current preview for the asset</param>
    [SerializeField]
    GameObject m_assetPreviewRoot = null;
    /// <param name="m_AssetPreviewMaterial">Material for the template of the object that is left behind.</param>
    [SerializeField]
    Material m_assetPreviewMaterial = null;
    ///<summary>The current preview of an asset that is being built</summary>
    private GameObject m_assetPreview;
    ///<summary>Counts preview requests so that only the latest load creates a preview</summary>
    private int m_previewRequest = 0;
    ///<summary>
    /// This is so that tiles such as Adventure are visible above the ground floor.
    ///</summary>
    private const float FOOTPRINT_HEIGHT = 6f;
    private bool snapToGrid = false;

    #region Properties
    public bool SnapToGrid { get { return snapToGrid; } }
    #endregion
    #region Public Functions
    /// <summary>
    /// Changes the value of snap to grid.
    /// Useful for having a user use their preference for this feature.
    /// </summary>
    public void ChangeSnapToGrid()
    {
        snapToGrid = !snapToGrid;
    }


    /// <summary>
    /// Updates the position of the asset placement preview to follow the cursor.
    /// <param name="selectedAsset">The ID of the just selected asset</param>
    /// <param name="mousePosition">The cursor position.</param>
    /// </summary>
    public void MoveAssetPlacementPreview(DataID selectedAsset, Vector3 mousePosition)
    {
        // The preview loads asynchronously, so moves that arrive before the prefab loads are
        // ignored.
        if (null == m_assetPreview)
        {
            return;
        }
        m_assetPreview.transform.position = CalculatePlacementLocation(selectedAsset, mousePosition);
    }

    public Vector3 CalculatePlacementLocation(DataID selectedAsset, Vector3 assetPosition)
    {
        var metadataTable = StaticDataProvider.Get<MapObjectMetadataTable>();
        int xSize = metadataTable.GetByID(selectedAsset).SizeX;
        int ySize = metadataTable.GetByID(selectedAsset).SizeY;

        // This centres the asset on the cursor; for example, a 4 by 2 asset at cursor (10.3, 5.7)
        // gives (8.3, 4.7), which snaps to (8, 4).
        assetPosition.x -= xSize / 2f;
        assetPosition.z -= ySize / 2f;
        // The preview height is always fixed at 10, whatever the cursor height.
        assetPosition.y = 10;
        if (snapToGrid)
        {
            // Floor rather than a truncating cast keeps negative positions on the correct cell, so
            // -0.5 goes to -1.
            assetPosition.x = (float)(Math.Floor(assetPosition.x));
            assetPosition.z = (float)(Math.Floor(assetPosition.z));
        }

        return assetPosition;
    }


    /// <summary>
    ///  Makes the right preview appear, replaces the old preview with this new preview
    /// </summary>
    /// <param name="asset">Asset to be changed</param>
    public void SelectedAssetChanged(DataID asset)
    {
        // The old preview is destroyed before the new one is requested, and only the latest load
        // creates a preview, so only one preview exists.
        TurnOffAssetPlacementPreview();
        InstantiatePreview(asset);
    }

    /// <summary>
    /// Instantiates the right preview according to Map Object Metadata.
    /// </summary>
    /// <param name="selectedAsset">Selected asset.</param>
    private void InstantiatePreview(DataID selectedAsset)
    {
        var prefabName = StaticDataProvider.Get<MapObjectMetadataTable>().GetByID(selectedAsset).PrefabName.Name;
        int request = ++m_previewRequest;

        // The prefab loads asynchronously, so the preview and footprint appear only once the load
        // completes.
        AssetBundleUtils.FetchAssetDeferred<GameObject>(prefabName)
            .Then(loadedPrefab => 
            {
                if (request != m_previewRequest)
                {
                    return;
                }
                m_assetPreview = Instantiate(loadedPrefab) as GameObject;
                m_assetPreview.name = "Asset Preview";
                // The scale is reset to 1 so the preview matches map units whatever scale the
                // prefab carries.
                m_assetPreview.transform.localScale = new Vector3(1, 1, 1);
                m_assetPreview.transform.SetParent(m_assetPreviewRoot.transform, true);
                //Only do footprints for POIs
                if (StaticDataProvider.Get<MapObjectMetadataTable>().GetPrefabType(selectedAsset) == MapEditorPrefabFilter.POI)
                {
                    CreateFootprintVisualizer(selectedAsset);
                }
            });
    }

    /// <summary>
    /// Creates the footprint visualizer.  
    /// This is just a quad the size of the asset's footprint.
    /// </summary>
    /// <param name="selectedAsset">Selected asset.</param>
    private void CreateFootprintVisualizer(DataID selectedAsset)
    {
        var metadataTable = StaticDataProvider.Get<GameShared.MapObjectMetadataTable>();
        var assetLength = metadataTable.GetByID(selectedAsset).SizeX;
        var assetWidth = metadataTable.GetByID(selectedAsset).SizeY;


        var footprintPreview = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // Parenting to the preview makes the footprint follow the preview as it moves.
        footprintPreview.transform.SetParent(m_assetPreview.transform, true);
        // A quad faces the Z axis by default, so turning it 90 degrees about X lays it flat on the
        // ground.
        footprintPreview.transform.rotation = Quaternion.Euler(90, 0, 0);
        footprintPreview.transform.localScale = new Vector3(assetLength, assetWidth, 1);
        // The quad's pivot is its centre, so shifting by half its size aligns its corner with the
        // asset origin; for example, a 4 by 2 asset shifts by 2 and 1.
        footprintPreview.transform.position += new Vector3(assetLength / 2f, FOOTPRINT_HEIGHT, assetWidth / 2f);

        var footPrintPreviewRenderer = footprintPreview.GetComponent<Renderer>();
        footPrintPreviewRenderer.material = m_assetPreviewMaterial;

    }

    /// <summary>
    /// Turns off the asset placement preview.
    /// This is used for switching different layers, different assets, and switching between placement tool and eraser tool.
    /// </summary>
    public void TurnOffAssetPlacementPreview()
    {
        if (null == m_assetPreview)
        {
            return;
        }
        // Destroy takes effect at the end of the frame, and the field still refers to the
        // destroyed object until InstantiatePreview assigns a new one.
        Destroy(m_assetPreview);
    }
    #endregion
}
