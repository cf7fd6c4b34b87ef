/*
 * Extends the tile action button box by also tracking the map selection, re-running the child
 * visibility check whenever it changes.
 */
using UnityEngine;
using GameClient.Map;
using GameShared;
using GameShared.Map;

public class TileActionRallyButtonBox : TileActionButtonBox
{
	private MapSelectionData selectionData;

	#region Properties

	public MapSelectionData SelectionData
	{
		get
		{
			return this.selectionData;
		}

		set
		{
			if( this.SetProperty( ref this.selectionData, value, "SelectionData" ) )
			{
				this.UpdateChildState();
			}
		}
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// Reads the selected map node rather than the node argument: no selection hides the child, a
	/// node with no seat-of-power entry allows it, otherwise the entry's Enabled flag decides.
	/// </summary>
	protected override bool AdditionalCheck( NodeTypeMetadata node )
	{
		if( SelectionData != null )
		{

			SeatOfPowerMetadata myMetadata = StaticDataProvider.Get<SeatOfPowerTable>().Get( SelectionData.SelectedMapNode.TypeID );
			if (myMetadata == null)
			{
				return true;
			}
			return myMetadata.Enabled;

		}
		
		return false;
	}

	#endregion
}
