/*
 * Describes one player keep from the Keeps worksheet: its Level from a mapped column, and a DID
 * that is replaced by the value in the Prefab column after the base read.
 */
namespace GameShared.Map {
    using Turbine;using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(new string[] {
        PREFAB})]
    public class PlayerKeepInfo : StaticDataObject {
        
        const string PREFAB = "Prefab";
        
        [JsonProperty]
        [WorksheetField]
        public int Level;
        
        public override string MainSheet {
            get {
                return "Keeps";
            }
        }
        
        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec) {
            base.ReadFromExcelWorksheet(reader, ec);
            // Overwrites whatever DID the base read set, so the prefab value identifies the keep.
            DID = reader.GetDataID(PREFAB);
        }
    }
}
