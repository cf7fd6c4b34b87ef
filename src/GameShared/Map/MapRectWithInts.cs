/*
 * Wraps a MapRect so that its Rect property is serialized through MapRectIntegerJsonConverter,
 * which stores position and size as truncated whole numbers.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapRectWithInts
    {
        [JsonProperty]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        public MapRect Rect { get; private set; }

        public MapRectWithInts(MapRect rect)
        {
            Rect = rect;
        }
    }
}
