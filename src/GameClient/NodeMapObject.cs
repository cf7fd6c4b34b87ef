/*
 * Wraps a map service response node as a map object. It exposes the node's location as its bounds
 * and mirrors the node's Def and ID as TypeID and InstanceID through property-change
 * notifications, and GetInteractableArea narrows those bounds using per-type metadata.
 */
namespace GameClient
{
	using GameShared;
	using GameShared.Map;
	using Turbine.ComponentModel;

	public class NodeMapObject : NotificationObject, IMapObject, IRectBounded
	{
		#region Constructors
		public NodeMapObject(MapServiceClient.MapResponseNode _node)
		{
			SetNode(_node);
		}
		#endregion

		#region Properties
		public MapServiceClient.MapResponseNode Node
		{
			get { return node; }
		}

		public MapRect Extents
		{
			get { return node.Location; }
		}

		public DataID TypeID
		{
			get { return typeId; }
		}

		public long InstanceID
		{
			get { return instanceID; }
			set { instanceID = value; }
		}
		#endregion

		#region PublicMethods
		public virtual void SetNode(MapServiceClient.MapResponseNode _node)
		{
			SetProperty(ref node, _node, "MapNode", null);
			// A null node resets TypeID to DataID.Invalid but leaves InstanceID at its previous
			// value.
			if (_node != null)
			{
				SetProperty(ref typeId, _node.Def, "TypeID", null);
				SetProperty(ref instanceID, _node.ID, "InstanceID", null);
			}
			else
			{
				SetProperty(ref typeId, DataID.Invalid, "TypeID", null);
			}
		}

		public MapRect GetInteractableArea()
		{
			// Metadata is looked up by type ID; with no entry, the whole node extent counts as
			// interactable.
			MapObjectMetadata def = StaticDataProvider.Get<MapObjectMetadataTable>().Get((long)TypeID);
			if (def == null)
			{
				return Extents;
			}
			else
			{
				// InteractableBox is relative to the node's location, so a node at (4,7) with a
				// 3x2 box at (1,2) gives a 3x2 rectangle at (5,9).
				MapCoord InteractableOrigin = new MapCoord(Node.Location.X + def.InteractableBox.X, Node.Location.Y + def.InteractableBox.Y);
				MapRect NewBox = new MapRect(InteractableOrigin, def.InteractableBox.Width, def.InteractableBox.Height);
				return NewBox;
			}
		}
		#endregion

		#region PrivateFields
		private MapServiceClient.MapResponseNode node;
		private DataID typeId = DataID.Invalid;
		private long instanceID;
		#endregion
	}
}
