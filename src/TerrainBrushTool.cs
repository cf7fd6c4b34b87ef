/*
 * Runs a map-editor terrain brush that follows the mouse, checks the tiles under it every frame
 * and, on right click, writes new terrain types into the terrain layer. Update snaps the brush to
 * the tile under the cursor and handles the biome, terrain type and brush-size keys. It then calls
 * IsValidUpdate, whose deferred query feeds IsValidArea and ValidTerrainCheck; these colour the
 * overlay and set the flags that InvalidWidgetUpdate folds into m_InvalidTileCheck.
 * OnRightMouseDown reads that flag, queries a wider area and passes the tiles to
 * TerrainTileTypeUpdate, which rebuilds them and dirties the layer. Biome 5 switches the brush
 * into a tile override mode with its own grid of markers, and MyITerrainTool carries the bounds
 * and tiles of one edit.
 */
using GameShared.Map;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Terrain type values are built as terrain index plus biome times four, so each biome from 0 to 4
/// owns a block of four consecutive values; biome 5 is treated as override mode instead.
/// </summary>
public class TerrainBrushTool : MonoBehaviour, IToolCommand
{
    /// <summary>
    /// Overlay labels and images are addressed as a 5 by 5 grid in the order the validity query
    /// returns tiles. The small brush maps its 3 by 3 result into the middle nine slots.
    /// </summary>
    [SerializeField]
    private Text[] m_TileOverlayText;
    [SerializeField]
    private Image[] m_TileOverlayImages;
    [SerializeField]
    private Color m_ValidColor = Color.white;
    [SerializeField]
    private Color m_InvalidColor = Color.white;
    /// <summary>
    /// Kept in 0..5 by BiomeUpdateAdd and BiomeUpdateSubtract, which wrap at both ends.
    /// </summary>
    [SerializeField]
    private int m_BiomeType;
    /// <summary>
    /// Kept in 0..3 by TerrainTypeAdd and TerrainTypeSubtract outside override mode.
    /// </summary>
    [SerializeField]
    private int m_TerrainType;
    /// <summary>
    /// When true, right click does not paint outside override mode; every completed validity query
    /// overwrites it through InvalidWidgetUpdate.
    /// </summary>
    [SerializeField]
    private bool m_InvalidTileCheck = true;
    /// <summary>
    /// Set by the BiomeType setter and cleared by Update after it refreshes the widget colours.
    /// </summary>
    private bool m_BiomeCheck = false;

    private GameObject m_InvalidWidget;
    private GameObject m_TerrainWidget;
    private Renderer gameObjectRenderer;
    private MaterialPropertyBlock materialPropertyBlock;
    /// <summary>
    /// World point under the mouse, recomputed at the start of every Update.
    /// </summary>
    private Vector3 m_BurshPosition = Vector3.zero;
    private Camera MapCamera;
    /// <summary>
    /// Tiles returned by the last right-click query; Undo walks this list.
    /// </summary>
    private List<SerializableTerrainTile> m_mapTiles;
    /// <summary>
    /// Rebuilt on each non-override right click by TerrainTileTypeUpdate, one entry per tile in
    /// m_mapTiles.
    /// </summary>
    private List<SerializableTerrainTile> m_updatedMapTiles;
    private MyITerrainTool m_ITerrain;

    /// <summary>
    /// Overwritten per tile by ValidBiomeCheck, so after a query it reflects the last tile checked.
    /// </summary>
    private bool m_InvalidBiomeCheck = true;
    /// <summary>
    /// Reset to false before each query and set to true by any tile outside the terrain tolerance.
    /// </summary>
    private bool m_InvalidTerrainCheck = true;

    [SerializeField]
    private Transform m_widget;

    [SerializeField]
    private Image m_BiomeDisplayImage;
    [SerializeField]
    private Image m_BiomeCircleWidgetImage;
    [SerializeField]
    private Text m_TerrainCircleWidgetText;
    [SerializeField]
    private Text m_TerrainTypeText;
    [SerializeField]
    private GameObject m_OuterPanel;


    /// <summary>
    /// True gives a 3 by 3 check and 5 by 5 edit area; false gives 5 by 5 and 7 by 7.
    /// </summary>
    private bool m_smallBrushSize = true;

    // Tile Override
    [SerializeField]
    private GameObject m_OverrideImage;
    /// <summary>
    /// Filled in Awake row by row, so the marker for row i, column k sits at i * overrideGridSize +
    /// k.
    /// </summary>
    private List<GameObject> m_OverrideImageList;
    [SerializeField]
    private Transform overrideCanvisTransform;
    /// <summary>
    /// With the default of 51, integer halving gives 25, which puts the middle cell at the grid's
    /// centre.
    /// </summary>
    [SerializeField]
    private int overrideGridSize = 51;
    private bool overrideTileDisplay = false;
    /// <summary>
    /// Entered when biome 5 is validated and left when any other biome is validated.
    /// </summary>
    private bool tileOverrideMode = false;
    /// <summary>
    /// Flipped by both terrain-type keys while in override mode and shown as "+" for true and "-"
    /// for false.
    /// </summary>
    private bool tileOverrideSetting = true;
    private const float overrideOffset = 3.3f;

    public int BiomeType
    {
        get
        {
            return m_BiomeType;
        }
        // Assigning from outside also sets m_BiomeCheck, so the widget colours catch up on the
        // next Update.
        set
        {
            m_BiomeType = value;
            m_BiomeCheck = true;
        }
    }
    /// <summary>
    /// Setting this to false permits a paint only until the next completed validity query
    /// overwrites it.
    /// </summary>
    public bool InvalidTileCheck
    {
        get
        {
            return m_InvalidTileCheck;
        }
        set
        {
            m_InvalidTileCheck = value;
        }
    }
    /// <summary>
    /// GameObject.Find returns null for a missing name, so each named object must exist in the
    /// scene or the following calls throw.
    /// </summary>
    private void Awake()
    {
        m_TerrainWidget = GameObject.Find("TerrainWidget");
        m_InvalidWidget = GameObject.Find("TerrainInvalid");
        MapCamera = GameObject.Find("MapCamera_CAM").GetComponent<Camera>();
        gameObjectRenderer = m_TerrainWidget.GetComponent<Renderer>();
        materialPropertyBlock = new MaterialPropertyBlock();
        // Needs the renderer and property block assigned above, and it also writes the terrain
        // text fields.
        WidgetColorUpdate(); // set initial Biome widget color
        m_OverrideImageList = new List<GameObject>();
        // Override widget grid
        int j = 0;
        // Builds overrideGridSize squared markers, which is 2601 with the default size.
        for (int i = 0; i < overrideGridSize; i++) {
            for (int k = 0; k < overrideGridSize; k++) {
                GameObject go = Instantiate(m_OverrideImage) as GameObject;
                go.name = m_OverrideImage.name + j;
                go.transform.SetParent(overrideCanvisTransform);
                // Column k runs along x and row i along z; the half-unit offset centres each
                // marker on its cell.
                go.transform.position = new Vector3(  k + 0.5f  , 0, i + 0.5f );// center each widget
                go.transform.rotation = new Quaternion(0, 0, 0, 0);
                m_OverrideImageList.Add(go);
                j++;
            }     
        }

        // After cloning, the template is hidden. With size 51, integer 51 / 2 is 25, so the canvas
        // then moves back 25 units in x and z and up by overrideOffset, which shifts every child
        // with it.
        m_OverrideImage.SetActive(false);
        // Position the grid ontop of actual grid with map object down below
        overrideCanvisTransform.transform.position = new Vector3(overrideCanvisTransform.transform.position.x - (overrideGridSize / 2)
                                                                , overrideCanvisTransform.transform.position.y + overrideOffset
                                                                , overrideCanvisTransform.transform.position.z - (overrideGridSize / 2));
    }

    private void Update()
    {
        // The depth passed is the camera's height, so a camera looking straight down from y = h
        // resolves the cursor onto the y = 0 plane.
        m_BurshPosition = MapCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, MapCamera.transform.position.y));
        // Flooring snaps the brush to a tile's integer corner, e.g. x 3.7 becomes 3 and x -0.2
        // becomes -1, while its own height is kept.
        transform.position = new Vector3(Mathf.FloorToInt(m_BurshPosition.x), transform.position.y, Mathf.FloorToInt(m_BurshPosition.z));
        if (Input.GetKeyDown(","))
        {
            BiomeUpdateSubtract();
        }
        if (Input.GetKeyDown("."))
        {
            BiomeUpdateAdd();
        }
        if (Input.GetKeyDown("["))
        {
            TerrainTypeSubtract();
        }
        if (Input.GetKeyDown("]"))
        {
            TerrainTypeAdd();
        }
        // The backslash key toggles brush size. A large brush scales the widget three times, shows
        // the outer panel and shrinks the biome circle image.
        if(Input.GetKeyDown("\\"))
        {
            if(m_smallBrushSize)
            {
                m_widget.localScale = new Vector3(3, 1, 3);
                m_smallBrushSize = false;
                m_OuterPanel.SetActive(true);
                m_BiomeCircleWidgetImage.rectTransform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            }
            else
            {
                m_widget.localScale = new Vector3(1, 1, 1);
                m_smallBrushSize = true;
                m_OuterPanel.SetActive(false);
                m_BiomeCircleWidgetImage.rectTransform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
            }
        }
  
    // Starts a new deferred query every frame, so the flags it sets may lag the brush position
    // until the promise completes.
    IsValidUpdate();
        // When override display is off, the marker canvas is hidden instead of queried.
        if(overrideTileDisplay)
        {
            TileOverrideCheck();
        }
        else if(overrideCanvisTransform.gameObject.activeSelf)
        {
            overrideCanvisTransform.gameObject.SetActive(false);
        }
        if(m_BiomeCheck)
        {
            Debug.Log("biomeUpdate");
            WidgetColorUpdate();
            m_BiomeCheck = false;
        }
        // A right click paints using whatever m_InvalidTileCheck the last completed check left.
        if (Input.GetMouseButtonDown(1))
        {
            Do();

        }
    }
      
    /// <summary>
    /// Returns the first item cast to a tile, or SerializableTerrainTile.Empty and false when the
    /// sequence is empty.
    /// </summary>
    private bool TryGetTerrainTile(IEnumerable<IMapObject> IMapList, out SerializableTerrainTile tile)
    {
        foreach (var item in IMapList)
        {
            tile = (SerializableTerrainTile)item;
            return true;
        }
        tile = SerializableTerrainTile.Empty;
        return false;
    }
    /// <summary>
    /// Copies the items in enumeration order; the explicit cast throws InvalidCastException for any
    /// item that is not a SerializableTerrainTile.
    /// </summary>
    private List<SerializableTerrainTile> GetTerrainTiles(IEnumerable<IMapObject> IMapList)
    {
        List<SerializableTerrainTile> tileList = new List<SerializableTerrainTile>();
        foreach (var item in IMapList)
        {
            tileList.Add((SerializableTerrainTile)item);
        }
      
        return tileList;
    }
    /// <summary>
    /// Entry point required by IToolCommand; the brush paints through the same path as a right
    /// click.
    /// </summary>
    public void Do()
    {
        OnRightMouseDown();
    }
    public void Undo()
    {
        foreach (SerializableTerrainTile tile in m_mapTiles)
        {
            UpdateMapTile(tile, m_ITerrain);
        }
    }

    private SerializableTerrainTile UpdateMapTile(SerializableTerrainTile updatedTile, MyITerrainTool m_ITerrain)
    {
        return updatedTile;
    }

    /// <summary>
    /// With the small brush at tile (10, 4), the query rect is (8, 2, 5, 5): a 5 by 5 block with
    /// the brush tile in its middle. The large brush gives a 7 by 7 block starting three tiles
    /// back.
    /// </summary>
    private void OnRightMouseDown()
    {
        // Get Area and Set Terrains

        float xPos;
        float zPos;
        float offset;
      
        if (m_smallBrushSize)
        {
            xPos = this.transform.position.x - 2;
            zPos = this.transform.position.z - 2;
            offset = 5.0f;
        }
        else
        {
            xPos = this.transform.position.x - 3;
            zPos = this.transform.position.z - 3;
            offset = 7.0f;
        }
        // Override mode narrows the area: the small brush becomes (x, z, 1), a single tile, and
        // the large brush becomes (x - 1, z - 1, 3).
        if(tileOverrideMode)
        {
            xPos = xPos + 2;
            zPos = zPos + 2;
            offset = offset - 4;
            IPromise<IEnumerable<IMapObject>> Promise = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(MapLayerType.Terrain).
           GetObjectsInAreaDeferred(new MapRect(xPos, zPos, offset, offset));
            // The callback runs when the query completes, so m_mapTiles and m_ITerrain change
            // then, not during this call.
            Promise.Then(iMapObjList =>
            {
                m_mapTiles = GetTerrainTiles(iMapObjList);// GetTerrainTiles
                m_updatedMapTiles = new List<SerializableTerrainTile>();

                m_ITerrain = new MyITerrainTool();
                m_ITerrain.MinCoords = new MapCoord(xPos, zPos);
                // The maximum corner is the minimum plus the area size on both axes.
                m_ITerrain.MaxCoords = new MapCoord(xPos + offset, zPos + offset);
                m_ITerrain.terrainTiles = m_mapTiles;
                for (int i = 0; i < m_mapTiles.Count; i++)
                {
                    m_mapTiles[i] = UpdateMapTile(m_mapTiles[i], m_ITerrain);
                }
                MapEditor.CurrentEditor.DirtyLayer(MapLayerType.Terrain);
            });
        } else if (!m_InvalidTileCheck)
        {
            IPromise<IEnumerable<IMapObject>> Promise = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(MapLayerType.Terrain).
           GetObjectsInAreaDeferred(new MapRect(xPos, zPos, offset, offset));
            Promise.Then(iMapObjList =>
            {
                m_mapTiles = GetTerrainTiles(iMapObjList);// GetTerrainTiles
                m_updatedMapTiles = new List<SerializableTerrainTile>();

                m_ITerrain = new MyITerrainTool();
                m_ITerrain.MinCoords = new MapCoord(xPos, zPos);
                m_ITerrain.MaxCoords = new MapCoord(xPos + offset, zPos + offset);
                // send to update terrain type. 
                TerrainTileTypeUpdate(m_ITerrain);
               
            });
        }
        else
        {
            Debug.Log("Invalid Tile Placement");
        }
    }

    /// <summary>
    /// Copies every queried tile into m_updatedMapTiles, gives the selected positions the brush's
    /// encoded type and marks all copies as overrides. The index ranges assume the area yields its
    /// tiles row by row.
    /// </summary>
    private void TerrainTileTypeUpdate(MyITerrainTool m_ITerrain)
    {
        int tileCounter = 0;
        if(m_smallBrushSize)
        {
             foreach (SerializableTerrainTile tile in m_mapTiles)
             {
                // For example, biome 2 with terrain 3 encodes as 3 + 2 * 4 = 11.
                TerrainType tempType = (TerrainType)(m_TerrainType + (m_BiomeType * 4));
                // In a 5 by 5 area read row by row, index 12 is the centre tile, so the small
                // brush changes one tile.
                if (tileCounter == 12)
                {
                    m_updatedMapTiles.Add(new SerializableTerrainTile(tempType, tile.Extents.Position));
                }
                else
                {
                    m_updatedMapTiles.Add(new SerializableTerrainTile(tile.Type, tile.Extents.Position));
                }
                tileCounter++;
             }
            // WithIsOverride is used through its return value, which is stored back into the list.
            for(int i = 0; i < m_updatedMapTiles.Count; i++)
            {
                m_updatedMapTiles[i] = m_updatedMapTiles[i].WithIsOverride(true); 
            }


            m_ITerrain.terrainTiles = m_updatedMapTiles;
             for (int i = 0; i < m_updatedMapTiles.Count; i++)
             {
                    // Indices 6 to 8, 11 to 13 and 16 to 18 are the inner 3 by 3 block of the 5 by
                    // 5 area.
                    if (i > 5 && i < 9)
                    {
                        UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                    }
                    else if (i > 10 && i < 14)
                    {
                        UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                    }
                    else if (i > 15 && i < 19)
                    {
                        UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                    }
             }
        }
        else
        {
            foreach (SerializableTerrainTile tile in m_mapTiles)
            {       
                TerrainType tempType = (TerrainType)(m_TerrainType + (m_BiomeType * 4));
                // In a 7 by 7 area, 16 to 18, 23 to 25 and 30 to 32 are the inner 3 by 3 block, so
                // the large brush retypes nine tiles.
                if (tileCounter > 15 && tileCounter < 19)
                    {
                        m_updatedMapTiles.Add(new SerializableTerrainTile(tempType, tile.Extents.Position));
                    }
                    else if (tileCounter > 22 && tileCounter < 26)
                    {
                        m_updatedMapTiles.Add(new SerializableTerrainTile(tempType, tile.Extents.Position));
                    }
                    else if (tileCounter > 29 && tileCounter < 33)
                    {
                        m_updatedMapTiles.Add(new SerializableTerrainTile(tempType, tile.Extents.Position));
                    }
                    else
                    {
                        m_updatedMapTiles.Add(new SerializableTerrainTile(tile.Type, tile.Extents.Position));
                    }
                    tileCounter = tileCounter + 1;
            }
            for(int i = 0; i < m_updatedMapTiles.Count; i++)
            {
                m_updatedMapTiles[i] = m_updatedMapTiles[i].WithIsOverride(true);
            }
            m_ITerrain.terrainTiles = m_updatedMapTiles;
            for (int i = 0; i < m_updatedMapTiles.Count; i++)
            {
                // These five ranges, 8 to 12 through 36 to 40, are the inner 5 by 5 block of the 7
                // by 7 area.
                if (i > 7 && i < 13)
                {
                    UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                }
                else if (i > 14 && i < 20)
                {
                    UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                }
                else if (i > 21 && i < 27)
                {
                    UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                }
                else if (i > 28 && i < 34)
                {
                    UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                }
                else if (i > 35 && i < 41)
                {
                    UpdateMapTile(m_updatedMapTiles[i], m_ITerrain);
                }
            }
        }

        // Marks the terrain layer dirty after both brush sizes have been processed.
        MapEditor.CurrentEditor.DirtyLayer(MapLayerType.Terrain);
    }
    public void WidgetColorUpdate()
    {
        switch (m_BiomeType)
        {
            case 0:
                // A MaterialPropertyBlock overrides _Color on this renderer only, leaving the
                // shared material unchanged.
                materialPropertyBlock.SetColor("_Color", Color.blue);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.blue;
                m_BiomeCircleWidgetImage.color = Color.blue;
                break;
            case 1:
                materialPropertyBlock.SetColor("_Color", Color.white);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.white;
                m_BiomeCircleWidgetImage.color = Color.white;
                break;
            case 2:
                materialPropertyBlock.SetColor("_Color", Color.green);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.green;
                m_BiomeCircleWidgetImage.color = Color.green;
                break;
            case 3:
                materialPropertyBlock.SetColor("_Color", Color.red);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.red;
                m_BiomeCircleWidgetImage.color = Color.red;
                break;
            case 4:
                materialPropertyBlock.SetColor("_Color", Color.black);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.black;
                m_BiomeCircleWidgetImage.color = Color.black;
                break;
            case 5:
                materialPropertyBlock.SetColor("_Color", Color.magenta);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.magenta;
                m_BiomeCircleWidgetImage.color = Color.magenta;
                break;
            // Any biome outside 0..5 is shown like biome 0.
            default:
                materialPropertyBlock.SetColor("_Color", Color.blue);
                gameObjectRenderer.SetPropertyBlock(materialPropertyBlock);
                m_BiomeDisplayImage.color = Color.blue;
                m_BiomeCircleWidgetImage.color = Color.blue;
                break;


        }
        // Bad fix for not wanting to Instantiate a bunch copies of prefab widgets, called from elswhere
        if(!tileOverrideMode)
        {
            m_TerrainTypeText.text = m_TerrainType.ToString();
            m_TerrainCircleWidgetText.text = m_TerrainTypeText.text;
        }
       
    }
    /// <summary>
    /// The small brush checks the 3 by 3 block around the brush tile, e.g. rect (9, 3, 3, 3) at
    /// tile (10, 4); the large brush checks 5 by 5.
    /// </summary>
    public void IsValidUpdate()
    {       
        float xPos;
        float zPos;
        float offset;
        if (m_smallBrushSize)
        {
            xPos = this.transform.position.x - 1;
            zPos = this.transform.position.z - 1;
            offset = 3.0f;
        }
        else
        {
            xPos = this.transform.position.x - 2;
            zPos = this.transform.position.z - 2;
            offset = 5.0f;
        }
        IPromise<IEnumerable<IMapObject>> Promise = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(MapLayerType.Terrain).
           GetObjectsInAreaDeferred(new MapRect(xPos, zPos, offset, offset));
        Promise.Then(iMapObjList =>
        {
            
            int tileCount = 0;
            List<SerializableTerrainTile> mapTileList = GetTerrainTiles(iMapObjList);
            // Cleared before the loop so that any out-of-tolerance tile in this query marks the
            // area invalid.
            m_InvalidTerrainCheck = false;
            foreach (SerializableTerrainTile mapTile in mapTileList)
            {
                // Updates the m_InvalidBiomeCheck
                IsValidArea(mapTile, tileCount);
                tileCount++;
            }
            // Runs once all tiles are checked, turning the two flags into the paint gate and the
            // warning widget.
            InvalidWidgetUpdate();
        });
    }
    /// <summary>
    /// Both bounds are inclusive. Each call overwrites the flag instead of accumulating it.
    /// </summary>
    public void ValidBiomeCheck(int biome, int min, int max)
    {
        
        if (biome >= min && biome <= max)
        {
            m_InvalidBiomeCheck = false;
        }
        else
        {
            m_InvalidBiomeCheck = true;
        }
    }
    /// <summary>
    /// Biome b accepts map types 4b through 4b + 3 and compares against m_TerrainType + 4b. Any
    /// biome other than 5 also leaves override mode if it is active.
    /// </summary>
    public void IsValidArea(SerializableTerrainTile myTile, int index)
    {
        int mapTileBiome = (int)myTile.Type;
        switch (m_BiomeType)
        {
            case 0: // Dune
                ValidBiomeCheck(mapTileBiome, 0, 3);
                ValidTerrainCheck(m_TerrainType, mapTileBiome, 0, index);
                if(tileOverrideMode)
                {
                    OverrideModeOff();
                }
                break;
            case 1: // Forest 
                ValidBiomeCheck(mapTileBiome, 4, 7);
                ValidTerrainCheck((m_TerrainType + 4), mapTileBiome, 4, index);
                if (tileOverrideMode)
                {
                    OverrideModeOff();
                }
                break;
            case 2: // Icecap
                ValidBiomeCheck(mapTileBiome, 8, 11);
                ValidTerrainCheck((m_TerrainType + 8), mapTileBiome, 8, index);
                if (tileOverrideMode)
                {
                    OverrideModeOff();
                }
                break;
            case 3: // Volcano
                ValidBiomeCheck(mapTileBiome, 12, 15);
                ValidTerrainCheck((m_TerrainType + 12), mapTileBiome, 12, index);
                if (tileOverrideMode)
                {
                    OverrideModeOff();
                }
                break;
            case 4: // Baseline
                ValidBiomeCheck(mapTileBiome, 16, 19);
                ValidTerrainCheck((m_TerrainType + 16), mapTileBiome, 16, index);
                if (tileOverrideMode)
                {
                    OverrideModeOff();
                }
                break;
            // Override mode is entered only once. Clearing both flags makes this check valid, and
            // the Subtract then Add pair flips tileOverrideSetting twice, so it stays the same
            // while its "+" or "-" label is redrawn.
            case 5: // tileOverride
                if(!tileOverrideMode)
                {
                    m_InvalidTerrainCheck = false;
                    m_InvalidBiomeCheck = false;
                    tileOverrideMode = true;
                    overrideTileDisplay = true;
                    m_TileOverlayImages[index].color = m_ValidColor;
                    m_TileOverlayText[index].text = string.Empty;
                    TerrainTypeSubtract();
                    TerrainTypeAdd();
                }
                break;
            default: // Dune
                ValidBiomeCheck(mapTileBiome, 0, 3);
                ValidTerrainCheck(m_TerrainType, mapTileBiome, 0, index);
                if (tileOverrideMode)
                {
                    OverrideModeOff();
                }
                break;
        }       
    }
    /// <summary>
    /// The mode is cleared first so both calls take the numeric branch. For example, terrain 0 goes
    /// to 3 and back to 0, so the value is unchanged while WidgetColorUpdate restores the number
    /// label.
    /// </summary>
    private void OverrideModeOff()
    {
        tileOverrideMode = false;
        overrideTileDisplay = false;
        TerrainTypeSubtract();
        TerrainTypeAdd();
    }

    /// <summary>
    /// For the small brush, the nine query indices are remapped into the middle of the 5 by 5
    /// overlay: 0 to 2 become 6 to 8, 3 to 5 become 11 to 13 and 6 to 8 become 16 to 18.
    /// Large-brush indices are used as they are.
    /// </summary>
    public void ValidTerrainCheck(int curTerrainType, int curMapTile, int min, int index)
    {
        if (m_smallBrushSize && index <= 2)
        {
            index += 6;
        }
        else if (m_smallBrushSize && index >= 3 && index <= 5)
        {
            index += 8;
        }
        else if (m_smallBrushSize && index >= 6 && index <= 8)
        {
            index += 10;
        }
     
      
        int mathCaclTemp = curMapTile - min;

        // A tile is valid within one step of the encoded brush type. For example, with Forest and
        // terrain 2, giving 6, map types 5, 6 and 7 pass and 8 fails.
        if (Mathf.Abs((float)curMapTile - (float)curTerrainType) <= 1)
        {
            m_TileOverlayImages[index].color = m_ValidColor;
        }
        else
        {
            m_InvalidTerrainCheck = true;
            m_TileOverlayImages[index].color = m_InvalidColor;
        }
        // The label is the map tile's index within the current biome's block, or X when it lies
        // outside. For example, type 9 with minimum 4 gives 5, so X is shown.
        if (mathCaclTemp < 0 || mathCaclTemp > 3)
        {
            m_TileOverlayText[index].text = "X";
        }
        else
        {
            m_TileOverlayText[index].text = (curMapTile - min).ToString();
        }
    }

    /// <summary>
    /// With size 51, the rect starts 24.5 units back from the brush and spans 50. Each returned
    /// tile turns on the marker at the same list position when it is an override, so markers line
    /// up only if the query order matches the grid's row order.
    /// </summary>
    private void TileOverrideCheck()
    {
        if(overrideTileDisplay)
        {
            if(!overrideCanvisTransform.gameObject.activeSelf)
            {
                overrideCanvisTransform.gameObject.SetActive(true);
            }
            // Position map object under Override canvis for query
            float xPos = this.transform.position.x - ((overrideGridSize / 2) - 0.5f);
            float zPos = this.transform.position.z - ((overrideGridSize / 2) - 0.5f);
            float offset = (overrideGridSize - 1);
            IPromise<IEnumerable<IMapObject>> Promise = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(MapLayerType.Terrain).
               GetObjectsInAreaDeferred(new MapRect(xPos, zPos, offset, offset));
            Promise.Then(iMapObjList =>
            {
                int tileCounter = 0;
                List<SerializableTerrainTile> mapTileList = GetTerrainTiles(iMapObjList);
                m_InvalidTerrainCheck = false;
                foreach (SerializableTerrainTile mapTile in mapTileList)
                {
                    m_OverrideImageList[tileCounter].SetActive(mapTile.IsOverride);
                    tileCounter++;
                }
            });
        }
    }

    /// <summary>
    /// The area counts as invalid if either flag is set; the widget is shown and painting is
    /// blocked in that case.
    /// </summary>
    public void InvalidWidgetUpdate()
    {
        bool isValid = m_InvalidTerrainCheck || m_InvalidBiomeCheck;
        m_InvalidTileCheck = isValid;
        m_InvalidWidget.SetActive(isValid);
    }
    // LH side

    public void TerrainTypeAdd()
    {
        if(tileOverrideMode)
        {
            if (tileOverrideSetting)
            {
                tileOverrideSetting = false;
                m_TerrainTypeText.text = "-";
                m_TerrainCircleWidgetText.text = m_TerrainTypeText.text;
            }
            else
            {
                tileOverrideSetting = true;
                m_TerrainTypeText.text = "+";
                m_TerrainCircleWidgetText.text = m_TerrainTypeText.text;
            }
        }
        else
        {
            m_TerrainType = (m_TerrainType + 1) % 4;
        }
        WidgetColorUpdate();
    }
    /// <summary>
    /// Wraps from 0 to 3. In override mode it flips the setting but rewrites only the side text.
    /// </summary>
    public void TerrainTypeSubtract()
    {
        if (tileOverrideMode)
        {
            if (tileOverrideSetting)
            {
                tileOverrideSetting = false;
                m_TerrainTypeText.text = "-";
            }
            else
            {
                tileOverrideSetting = true;
                m_TerrainTypeText.text = "+";
            }
        }
        else
        {
            if (m_TerrainType == 0)
            {
                m_TerrainType = 3;
            }
            else
            {
                m_TerrainType = m_TerrainType - 1;
            }
        }
        WidgetColorUpdate();
    }
    // RH side
    public void BiomeUpdateAdd()
    {
        if (m_BiomeType == 5)
        {
            m_BiomeType = 0;
        }
        else
        {
            m_BiomeType = m_BiomeType + 1;
        }
        WidgetColorUpdate();
    }
    /// <summary>
    /// Wraps from 0 to 5.
    /// </summary>
    public void BiomeUpdateSubtract()
    {
        if (m_BiomeType == 0)
        {
            m_BiomeType = 5;
        }
        else
        {
            m_BiomeType = m_BiomeType - 1;
        }
        WidgetColorUpdate();
    }
}
/// <summary>
/// Holds the bounds and tile list for one brush edit, built by OnRightMouseDown.
/// </summary>
class MyITerrainTool : ITerrain
{
    public MapCoord maxCoords;
    public MapCoord minCoords;
    public List<SerializableTerrainTile> terrainTiles;
    public MapCoord MaxCoords
    {
        get
        {
            return maxCoords;
        }
        set
        {
            maxCoords = value;
        }
    }
    public MapCoord MinCoords
    {
        get
        {
            return minCoords;
        }
        set
        {
            minCoords = value;
        }
    }

    /// <summary>
    /// Scans every tile, so the last tile at a matching coordinate wins. It returns
    /// TerrainType.Empty when none match and throws when no tile list has been assigned.
    /// </summary>
    public TerrainType GetTerrain(MapCoord coord)
    {
        TerrainType type = TerrainType.Empty;
        if (terrainTiles != null)
        {
            for (int i = 0; i < terrainTiles.Count; i++)
            {
                if (terrainTiles[i].Extents.Position == coord)
                {
                    type = terrainTiles[i].Type;
                }
            }
            return type;
        }
        throw new ArgumentOutOfRangeException(string.Format("Error: No Terrain added "));
    }
}
