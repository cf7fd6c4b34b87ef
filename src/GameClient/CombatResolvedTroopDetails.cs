/*
 * Holds one troop outcome of a resolved combat, read from JSON: survived, lost, wounded and killed
 * counts and a power delta.
 */
using Newtonsoft.Json;

namespace GameClient
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CombatResolvedTroopDetails
    {
        public CombatResolvedTroopDetails()
        {
        }

        /// <summary>
        /// Setters are private, so these values are set only through the JsonProperty mappings.
        /// </summary>
        [JsonProperty("survived")]
        public long Survived { get; private set; }

        [JsonProperty("lost")]
        public long Lost { get; private set; }

        [JsonProperty("wounded")]
        public long Wounded { get; private set; }

        [JsonProperty("killed")]
        public long killed { get; private set; }

        [JsonProperty("power_delta")]
        public long PowerDelta { get; private set; }
    }
}
