using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using System;

/// <summary>
/// This class encapsulates the functionality of placing assets on the map.
/// </summary>
internal class PlacementTool
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public PlacementTool(){ }
    #endregion

    #region Functions

    /// <summary>
    /// Execute the Placement tool with the given layer, location, and assetID
    /// </summary>
    /// <param name="layer"></param>
    /// <param name="location"></param>
    /// <param name="assetID"></param>
    public IToolCommand Execute(MapLayerType layer, MapCoord location, DataID assetID)
    {
        // Only the POI and Decoration layers accept placement, and any other layer throws, so a
        // new placeable layer needs its own case here.
        switch (layer)
        {
            case MapLayerType.POI:
                return new PoiPlacementCommand(layer, location, assetID);

            case MapLayerType.Decoration:
                return new DecoPlacementCommand(layer, location, assetID);

            default:
                throw new System.Exception(layer + " is an invalid layer type for placement.");
        }
    }
    #endregion
}
