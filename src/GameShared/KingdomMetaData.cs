/*
 * Describes a kingdom by name, description and image from the Main sheet. Its table also takes
 * part in asset bundle manifest generation. Seat of power verification requires each seat's
 * kingdom to exist in this table.
 */
using Newtonsoft.Json;

namespace GameShared {
    [JsonObject(MemberSerialization.OptIn)]
    public class KingdomMetaData : StaticDataObject {
        [JsonProperty]
        [WorksheetField] public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField] public string Description { get; private set; }

        /// <summary>
        /// Unlike the other fields here, Image has a public setter.
        /// </summary>
        [JsonProperty]
        [WorksheetField] public string Image { get; set; }

        public override string MainSheet {
            get {
                return "Main";
            }
        }

        public override void Verify(ErrorCollector ec) {
            base.Verify(ec);
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec) {
            base.ReadFromExcelWorksheet(reader, ec);
        }
    }
    [JsonObject(MemberSerialization.OptIn)]
    public class KingdomMetaDataTable : StaticDataObjectTable<KingdomMetaData>, IAssetBundleManifestGenerator {
    }
}
