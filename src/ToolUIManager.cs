using System;
using UnityEngine;
using UnityEngine.UI;
using GameShared;
using GameShared.Map;


/// <summary>
/// Shows the ToolManager's state as text every frame and turns UI strings into tool and layer
/// changes.
/// </summary>
public class ToolUIManager : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField]
    ToolManager manager;
    [SerializeField]
    Text activeLayerLabel;
    [SerializeField]
    Text activeToolLabel;
    [SerializeField]
    Text snapToGridLabel;
    [SerializeField]
    Button snapToGridButton;
    #endregion

    #region Constructors
    private void Awake()
    { }
    #endregion

    #region Unity Methods

    /// <summary>
    /// Updates the UI overlay to reflect the ToolManager's current state
    /// </summary>
    void Update()
    {
        activeToolLabel.text = "Active Tool: " + manager.ActiveTool;

        activeLayerLabel.text = "Active Layer: " + manager.ActiveLayer;

        snapToGridLabel.text = "Snapping to Grid: " + manager.PlacementUI.SnapToGrid;
    }
    #endregion

    #region Event Handling Methods
    /// <summary>
    /// Receives the currently selected tool from the UI interface, then
    /// sets the ToolManager's active tool
    /// </summary>
    /// <param name="toParse">A string representation of the updated tool </param>
    public void ChangeTool(String toParse)
    {
        try
        {
            ToolType tool = (ToolType) Enum.Parse(typeof(ToolType), toParse);

            manager.ChangeTool(tool);
        }
        catch
        {
            Debug.LogError("Error parsing the tool type. Please double check your spelling!");
        }
    }

    /// <summary>
    /// Receives the currently selected layer from the UI interface, then
    /// sets the ToolManager's active layer
    /// </summary>
    /// <param name="toParse">A string representation of the updated layer</param>
    public void ChangeLayer(String toParse)
    {
        try
        {
            MapLayerType layer = (MapLayerType) Enum.Parse(typeof(MapLayerType), toParse);
            
            // Keeps the snap button in step with ToolManager, which locks snapping while the
            // Terrain layer is active.
            if (layer == MapLayerType.Terrain)
            {
                snapToGridButton.interactable = false;
            }
            else
            {
                snapToGridButton.interactable = true;
            }

            manager.ChangeLayer(layer);
        }
        catch
        {
            Debug.LogError("Error parsing the layer type. Please double check your spelling!");
        }
    }
    #endregion
}
