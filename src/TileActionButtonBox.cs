/*
 * Shows or hides a child object for one node action. When the selected node type changes, the
 * child is made active only if that type lists the action and AdditionalCheck, which subclasses
 * override, also passes.
 */
using UnityEngine;
using Turbine.Unity;
using Turbine;
using GameClient.Map;
using GameClient;
using GameClient.Allegiance;
using GameShared.Map;
using GameShared;

public class TileActionButtonBox : NotificationMonoBehaviour
{
	[SerializeField]
	private GameObject child;
	public NodeActionType action;

	private NodeTypeMetadata selectedNodeType;

	#region Properties

	public NodeTypeMetadata SelectedNodeType
	{
		get
		{
			return this.selectedNodeType;
		}

		set
		{
			if( this.SetProperty( ref this.selectedNodeType, value, "SelectedNodeType" ) )
			{
				this.UpdateChildState();
			}
		}
	}

	#endregion

	#region Private Methods

	protected void UpdateChildState()
	{
		// With no selected node type the child keeps whatever state it had.
		if( SelectedNodeType != null )
		{
			child.SetActive( SelectedNodeType.NodeActions.Contains( action ) && this.AdditionalCheck( SelectedNodeType ) );
		}
	}

	protected virtual bool AdditionalCheck( NodeTypeMetadata node )
	{
		return true;
	}

	#endregion
}
