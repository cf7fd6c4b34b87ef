/*
 * Per-tile-type terrain facts read from the TerrainTileMetadata worksheet: whether a tile is a
 * ledge, whether it is water, and its height. TerrainTileMetadataTable looks these up by tile
 * type.
 */
namespace GameShared.Map {
    using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    public class TerrainTileMetadata : StaticDataObject {
        
        [JsonProperty]
        [WorksheetField]
        public bool IsLedge {
            get;
            private set;
        }
        
        [JsonProperty]
        [WorksheetField]
        public bool IsWater {
            get;
            private set;
        }
        
        [JsonProperty]
        [WorksheetField]
        public float Height {
            get;
            private set;
        }
        
        public override string MainSheet {
            get {
                return "TerrainTileMetadata";
            }
        }
    }
}
