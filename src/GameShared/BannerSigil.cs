/*
 * Describes one banner sigil from the "Sigils" sheet: its name, its saved Value, which
 * BannerSigilTable keeps unique, a player-allowed flag, a sort order, and sprite names from the
 * Small, Base and Dyeable columns.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Defines a single banner sigil available in the game.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerSigil : StaticDataObject
    {
        public override string MainSheet => "Sigils";

        [JsonProperty]
        [WorksheetField("Name")]
        public string Name { get; private set; }

        /// <summary>
        /// BannerDesc writes this as the second number of a saved banner string, and
        /// BannerSigilTable.GetDIDForValue maps it back.
        /// </summary>
        [JsonProperty]
        [WorksheetField("Saved Value")]
        public int Value { get; private set; }

        [JsonProperty]
        [WorksheetField("Player Allowed")]
        public bool PlayerAllowed {get; private set;}

        [JsonProperty]
        [WorksheetField("Small")]
        public string SpriteSmall { get; private set; }

        [JsonProperty]
        [WorksheetField("Base")]
        public string SpriteBase { get; private set; }

        [JsonProperty]
        [WorksheetField("Dyeable")]
        public string SpriteDyeable { get; private set; }

        [JsonProperty]
        [WorksheetField("Sort Order")]
        public int SortOrder { get; private set; }
    }
}
