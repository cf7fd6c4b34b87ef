/*
 * Pairs an item's data ID with a progression's data ID for JSON serialization.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ItemProgression
    {
        [JsonProperty]
        public DataID Item { get; set; }

        [JsonProperty]
        public DataID Progression { get; set; }
    }
}
