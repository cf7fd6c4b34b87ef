/*
 * Places a newly built map object on a layer as an undoable command. Do builds the object once
 * from the asset's metadata footprint through a subclass hook, then queues a deferred add. Undo
 * queues a deferred removal of that same object, so Do must run before Undo. The POI subclass
 * takes the object's ID from a matching seat-of-power entry when one exists.
 */
using GameShared;
using GameShared.MapGeneration;
using GameShared.Map;
using UnityEngine;
using System;
using Turbine.Threading.Deferrable;

/// <summary>
/// This class encapsulates a command to place a map object on a map layer
/// </summary>
public abstract class PlacementCommand : IToolCommand
{
	#region Member Fields

	private MapLayerType m_workingLayer;
	private MapCoord m_location;
	private DataID m_assetID;

	/// <summary>
	/// Built on the first Do and kept, so running Do again after Undo re-adds the very object that
	/// Undo removed.
	/// </summary>
	private IMapObject m_placedObject;

	#endregion

	#region Constructors
	public PlacementCommand(MapLayerType layer, MapCoord loc, DataID assetID)
	{
		m_workingLayer = layer;
		m_location = loc;
		m_assetID = assetID;
	}
	#endregion

	#region Command Implementation
	public void Do()
	{
	    if(m_placedObject == null)
        {
            var metadataTable = GameShared.StaticDataProvider.Get<MapObjectMetadataTable>();
            var assetLength = metadataTable.GetByID(m_assetID).SizeX;
		    var assetWidth = metadataTable.GetByID(m_assetID).SizeY;
			// The footprint starts at the placement coordinate and takes SizeX and SizeY from the
			// asset's metadata as its two extents.
			MapRect rect = new MapRect(m_location, assetLength, assetWidth);
            m_placedObject = CreateMapObject(rect, metadataTable.GetByID(m_assetID).PrefabName);
        }

		var modifiableLayer = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(m_workingLayer);
        // A null layer stops the command with an exception before anything is queued.
        if(modifiableLayer == null)
        {
            throw new Exception("Not able to place an asset on the current layer");
        }

        // The layer is marked dirty only after the deferred add completes; errors in that chain
        // are logged rather than rethrown here.
        modifiableLayer.DeferredAdd(m_placedObject)
            .Then(() => MapEditor.CurrentEditor.DirtyLayer(m_workingLayer))
            .Catch(exception => Debug.LogException(exception));

        Debug.Log("Placing on the " + m_workingLayer.ToString() + " layer at location " + m_location + " of assetID " + m_assetID);
	}

    public void Undo()
    {
        if(m_placedObject == null)
        {
            throw new Exception("Somehow we are trying to undo an action that has not been done yet.");
        }

        var modifiableLayer = MapEditor.CurrentEditor.ModifiableMap.GetModifiableLayer(m_workingLayer);
        if(modifiableLayer == null)
        {
            throw new Exception("Not able to place an asset on the current layer");
        }

        modifiableLayer.DeferredRemove(m_placedObject)
            .Then(() => MapEditor.CurrentEditor.DirtyLayer(m_workingLayer))
            .Catch(exception => Debug.LogException(exception));

        Debug.Log("Undoing placing on the " + m_workingLayer.ToString() + " layer at location " + m_location + " of assetID " + m_assetID);
    }
    #endregion

    /// <summary>
    /// Subclasses turn the footprint and the asset's prefab ID into the concrete map object to
    /// place.
    /// </summary>
    protected abstract IMapObject CreateMapObject(MapRect rect, DataID prefabName);
}


internal class PoiPlacementCommand : PlacementCommand
{
    public PoiPlacementCommand(MapLayerType layer, MapCoord loc, DataID assetID) : base(layer, loc, assetID)
    {
    }

    protected override IMapObject CreateMapObject(MapRect rect, DataID prefabName)
    {
        GameShared.SeatOfPowerMetadata metadata;
        // When a seat-of-power entry uses this prefab, the object takes that entry's ID; otherwise
        // the prefab ID itself is used.
        if (TryGetMetadataForPrefab(prefabName, out metadata))
        {
            return new PoiObject(metadata.DID, rect);
        }
        else
        {
            return new PoiObject(prefabName, rect);
        }
    }

    private bool TryGetMetadataForPrefab(DataID prefabID, out GameShared.SeatOfPowerMetadata metadata)
    {
        var powTable = StaticDataProvider.Get<GameShared.SeatOfPowerTable>();
        // Linear scan over every entry; the first whose prefab matches wins, so any later
        // duplicates are ignored.
        foreach (var seatOfPowerMetadata in powTable.Values)
        {
            if (seatOfPowerMetadata.Prefab == prefabID)
            {
                metadata = seatOfPowerMetadata;
                return true;
            }
        }

        metadata = null;
        return false;
    }
}
