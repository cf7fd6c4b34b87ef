/*
 * Decides whether a seat-of-power attack action applies to the current map selection. Setting
 * SelectionData re-runs the child-state update, and AdditionalCheck looks up the selected node's
 * type in the seat table.
 */
using UnityEngine;
using GameClient.Map;
using GameClient;
using GameShared;
using GameShared.Map;

public class TileActionSoPAttackButtonBox : TileActionButtonBox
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
	/// With no selection the button is hidden; otherwise the seat's Enabled flag decides.
	/// </summary>
	protected override bool AdditionalCheck( NodeTypeMetadata node )
	{
		if( SelectionData != null )
		{

			SeatOfPowerMetadata myMetadata = StaticDataProvider.Get<SeatOfPowerTable>().Get( SelectionData.SelectedMapNode.TypeID );
			// A type missing from the table yields null, which counts the same as a disabled seat.
			return myMetadata != null && myMetadata.Enabled;

		}
		
		return false;
	}

	#endregion
}
