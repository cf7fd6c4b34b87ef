/*
 * Links a teleport entry from Sheet1 to a density map ID read from the Density Map column, with a
 * plain table holding the rows.
 */
using Newtonsoft.Json;

namespace GameShared {
    [JsonObject(MemberSerialization.OptIn)]
    public class TeleportMetadata : StaticDataObject {
        public override string MainSheet {
            get {
                return "Sheet1";
            }
        }

        [JsonProperty]
        [WorksheetField("Density Map")] public DataID DensityMap { get; private set; }
    }

    public class TeleportMetadataTable : StaticDataObjectTable<TeleportMetadata> {

    }
}
