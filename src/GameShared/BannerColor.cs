/*
 * Describes one banner color option from the "Colors" sheet, with a plain RGBA set and a 3D RGBA
 * set. The simple fields come from their worksheet columns. The two ColorHolder values have no
 * WorksheetField and are filled after the base read, each from four extra columns declared by
 * WorksheetExtraHeaders.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Defines a single banner color option available in the game.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    [WorksheetExtraHeaders(H_RED, H_GREEN, H_BLUE, H_ALPHA, H_RED3D, H_GREEN3D, H_BLUE3D, H_ALPHA3D)]
    public class BannerColor : StaticDataObject
    {
        public override string MainSheet => "Colors";

        [JsonProperty]
        [WorksheetField]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField("Saved Value")]
        public int Value { get; private set; }

        /// <summary>
        /// Filled only in ReadFromExcelWorksheet; when loaded from JSON it comes from its
        /// serialized value.
        /// </summary>
        [JsonProperty]
        public ColorHolder ColorHolder { get; private set; }

        [JsonProperty]
        public ColorHolder ColorHolder3D { get; private set; }

        [JsonProperty]
        [WorksheetField("Sort Order")]
        public int SortOrder { get; private set; }

        protected const string H_RED = "Red";
        protected const string H_GREEN = "Green";
        protected const string H_BLUE = "Blue";
        protected const string H_ALPHA = "Alpha";
        /// <summary>
        /// The names are in red, green, blue, alpha order because ColorHolder reads them by
        /// position and requires exactly four.
        /// </summary>
        protected static readonly string[] Colors2D = new [] { H_RED, H_GREEN, H_BLUE, H_ALPHA };

        protected const string H_RED3D = "Red3D";
        protected const string H_GREEN3D = "Green3D";
        protected const string H_BLUE3D = "Blue3D";
        protected const string H_ALPHA3D = "Alpha3D";
        protected static readonly string[] Colors3D = new[] { H_RED3D, H_GREEN3D, H_BLUE3D, H_ALPHA3D };

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
            // Runs after base.ReadFromExcelWorksheet. The plain set reads the Colors2D columns and
            // the 3D set reads the Colors3D columns.
            ColorHolder = new ColorHolder(reader, Colors2D);
            ColorHolder3D = new ColorHolder(reader, Colors3D);
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }
    }
}
