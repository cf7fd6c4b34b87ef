/*
 * Base map-node classes whose property setters go through SetProperty, raising change
 * notifications for extents, type, instance ID and level.
 */
using Turbine;
using Turbine.ComponentModel;

namespace GameShared.Map
{
	public abstract class MapNode : NotificationObject, IMapNode
	{
		protected MapRect extents;
		/// <summary>
		/// The notification names passed here differ from the property names, so listeners must
		/// watch "Location", "Def" and "ID".
		/// </summary>
		public MapRect Extents { get => extents; set => SetProperty(ref extents, value, "Location"); }

		// Map Object block
		protected DataID typeID;
		public DataID TypeID { get => typeID; internal set => SetProperty(ref typeID, value, "Def"); }

		protected long instanceID;
		public long InstanceID { get => instanceID; set => SetProperty(ref instanceID, value, "ID"); }
	}

	public abstract class LeveledMapNode : MapNode, ILeveledMapNode
	{
		protected int level;
		public int Level { get => level; set => SetProperty(ref level, value); }
	}
}
