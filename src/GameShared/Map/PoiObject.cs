using Newtonsoft.Json;

namespace GameShared.Map
{
	/// <summary>
	/// A POI within a map region.
	/// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(MapObjectConverter))]
    public class PoiObject : IMapObject
	{
        public PoiObject(DataID id, MapRect rect)
        {
            TypeID = id;
            Extents = rect;
        }

        /// <summary>
        /// Extents of the map point of interest.
        /// </summary>
        [JsonProperty]
        public MapRect Extents { get; private set; }

        /// <summary>
        /// The type id of this Poi.
        /// </summary>
        [JsonProperty]
        public DataID TypeID { get; private set; }

        /// <summary>
        /// Not marked [JsonProperty] under opt-in serialization, so default JSON handling drops it
        /// and writes only Extents and TypeID.
        /// </summary>
        public long InstanceID
        {
            get;
            set;
        }
    }
}
