/*
 * Describes one banner house from the "Houses" sheet. It includes a full BannerDesc built from
 * five extra worksheet columns after the base read. The house flagged DefaultPlayer supplies the
 * fallback parts that BannerDesc and the banner tables use.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Defines a single banner house available in the game.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    [WorksheetExtraHeaders(H_BACKGROUND, H_COLORPRIMARY, H_COLORSECONDARY, H_SIGIL, H_COLORSIGIL)]
    public class BannerHouse : StaticDataObject
    {
        public override string MainSheet => "Houses";

        [JsonProperty]
        [WorksheetField]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField("Default Player")]
        public bool DefaultPlayer { get; private set; } = false;

        [JsonProperty]
        [WorksheetField("Check Background")]
        public bool CheckBackground { get; private set; } = false;

        [JsonProperty]
        public BannerDesc BannerDesc { get; private set; }

        const string H_BACKGROUND = "Background";
        const string H_COLORPRIMARY = "ColorPrimary";
        const string H_COLORSECONDARY = "ColorSecondary";
        const string H_SIGIL = "Sigil";
        const string H_COLORSIGIL = "ColorSigil";

        /// <summary>
        /// The constants are passed in the order BannerDesc's worksheet constructor expects:
        /// background, primary color, secondary color, sigil, sigil color. The sigil comes after
        /// the colors here, unlike in the saved string.
        /// </summary>
        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
            BannerDesc = new BannerDesc(reader, 
                    H_BACKGROUND, H_COLORPRIMARY, 
                    H_COLORSECONDARY, H_SIGIL, H_COLORSIGIL);
        }
       public override void Verify(ErrorCollector ec)
        {
            this.BannerDesc.Verify(ec);
            base.Verify(ec);
        }
    }
}
