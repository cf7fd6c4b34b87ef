/*
 * Looks up terrain metadata by tile type through the shared static data provider. Shortcut methods
 * return the ledge, water and height values for a map object's tile type. Every lookup throws
 * rather than returning a default value.
 */
namespace GameShared.Map {
    using Turbine;
    using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    public class TerrainTileMetadataTable : StaticDataObjectTable<TerrainTileMetadata> {
        
        public static TerrainTileMetadata GetTerrainTileMetaData(DataID typeDID) {
            // An invalid type ID fails before the table is accessed.
            if ((typeDID == DataID.Invalid)) {
                throw new System.Exception("Erorr: asked for tilemetadata for null");
            }
            TerrainTileMetadataTable terrainTileMetadataTable = StaticDataProvider.Get<TerrainTileMetadataTable>();
            TerrainTileMetadata terrainTileMetadata;
            if ( !(terrainTileMetadataTable.TryGet(typeDID, out terrainTileMetadata))) {
                throw new System.Exception(("Error: No terrain tile metadata found for tile: " + typeDID.Name));
            }
            return terrainTileMetadata;
        }
        
        public static bool IsTileALedge(IMapObject terrainTile) {
            // Throws the same exceptions as GetTerrainTileMetaData for an invalid or unknown tile
            // type.
            return GetTerrainTileMetaData(terrainTile.TypeID).IsLedge;
        }
        
        public static bool IsTileWater(IMapObject terrainTile) {
            return GetTerrainTileMetaData(terrainTile.TypeID).IsWater;
        }
        
        public static float GetTileHeight(IMapObject terrtainTile) {
            return GetTerrainTileMetaData(terrtainTile.TypeID).Height;
        }
    }
}
