/*
 * Specializes PlacementCommand by overriding CreateMapObject to build a DecoObject from the given
 * rect and asset ID, passing constructor arguments straight to the base.
 */
using GameShared.Map;

internal class DecoPlacementCommand : PlacementCommand
{
	public DecoPlacementCommand (MapLayerType layer, MapCoord loc, GameShared.DataID assetID ) : base(layer, loc,  assetID)
	{

	}



	protected override GameShared.Map.IMapObject CreateMapObject (GameShared.Map.MapRect rect, GameShared.DataID prefabName)
	{
		return new GameShared.Map.DecoObject (prefabName, rect);
	}
}
