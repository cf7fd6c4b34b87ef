/*
 * Describes one banner background from the "Backgrounds" sheet: its name, its saved Value, which
 * BannerBackgroundTable keeps unique, and its Pattern column.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Defines the background for a banner in the game.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BannerBackground : StaticDataObject
    {
        public override string MainSheet => "Backgrounds";

        [JsonProperty]
        [WorksheetField]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField("Saved Value")]
        public int Value { get; private set; }

        [JsonProperty]
        [WorksheetField("Pattern")]
        public string SpritePattern { get; private set; }
    }
}
