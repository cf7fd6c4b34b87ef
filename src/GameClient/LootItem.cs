/*
 * Holds one loot entry read from JSON: an item definition, a quantity, and a Quality value taken
 * from the "level" field.
 */
using Newtonsoft.Json;
using GameShared;

namespace GameClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LootItem
    {
        [JsonProperty("item_def")]
        public DataID ItemDef { get; private set; }

        [JsonProperty("level")]
        public int Quality { get; private set; }

        [JsonProperty("quantity")]
        public long Quantity { get; private set; }

        public LootItem()
        {
        }
    }
}
