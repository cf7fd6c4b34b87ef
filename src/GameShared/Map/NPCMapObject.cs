namespace GameShared.Map
{
    /// <summary>
    /// A map object that represents an npc
    /// </summary>
	public class NPCMapObject : IMapObject
	{
        /// <summary>
        /// The instance id of the npc this object represents
        /// </summary>
        public long InstanceID
        {
            get;
            set;
        }

        /// <summary>
        /// The type id of the npc this map object represents
        /// </summary>
        public DataID TypeID
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike PoiObject, every property here is publicly settable, including Extents and
        /// TypeID.
        /// </summary>
        public MapRect Extents
        {
            get;
            set;
        }
    }
}
