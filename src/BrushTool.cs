/*
 * BrushTool turns a brush stroke (layer, map coordinates, asset ID) into a BrushCommand and
 * returns it as an IToolCommand for the caller to run; both Do and Undo only write a log line
 * naming the layer, asset and locations.
 */
using System.Collections.Generic;
using GameShared.Map;

// curretly this is just a stub
internal class BrushTool
{
	public BrushTool ()
	{
	}

	public IToolCommand Execute(MapLayerType layer,List<MapCoord> locs,long assetUID)
	{
		BrushCommand command = new BrushCommand (layer, assetUID, locs);
		return command;
	}


}
internal class BrushCommand : IToolCommand
{
	private MapLayerType editedLayer;
	private long brushAssetUID;
	private List<MapCoord> locations;

	public BrushCommand(MapLayerType layer, long uID, List<MapCoord> locations)
	{
		this.editedLayer = layer;
		this.brushAssetUID = uID;
		// Stores the caller's list reference rather than a copy, so later edits to that list show
		// up in Do and Undo.
		this.locations = locations;
	}

	public void Do()
	{
		UnityEngine.Debug.Log ("Brushing on " + editedLayer.ToString() +"Layer of asset ID:"+ brushAssetUID + " at locations " + locations.ToString());
	}

	public void Undo()
	{
		UnityEngine.Debug.Log ("Undoing brush action on " + editedLayer.ToString() +"Layer of asset ID:"+ brushAssetUID + " at locations " + locations.ToString());
	}
}
