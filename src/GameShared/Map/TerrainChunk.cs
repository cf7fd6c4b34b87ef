/*
 * Holds a rectangle of terrain tiles in a two-dimensional array indexed by x and then y, offset
 * from MinCoords. After construction and after JSON deserialization, each tile is given its map
 * position, since the tile's marked JsonProperty members do not include it.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace GameShared.Map {

    [JsonObject(MemberSerialization.OptIn)]
    public class TerrainChunk : ITerrain {

        [JsonProperty]
        protected SerializableTerrainTile[,] Tiles { get; set; }
        
        [JsonProperty]
        public MapCoord MinCoords
        {
            get;
            protected set;
        }

        [JsonProperty]
        public MapCoord MaxCoords
        {
            get;
            protected set;
        }
        
        public TerrainChunk() { }

        public TerrainChunk(MapRect rect, SerializableTerrainTile[,] tiles)
        {
            MinCoords = rect.Min;
            MaxCoords = rect.Max;
            Tiles = tiles;

            InitTilePositions();
        }

        public TerrainType GetTerrain(MapCoord coord)
        {
            return GetTile(coord).Type;
        }

        public SerializableTerrainTile GetTile(MapCoord coord)
        {
            // For example, with MinCoords (10, 20) the coord (12, 25) reads Tiles[2, 5];
            // coordinates outside the array throw.
            return Tiles[(int)(coord.x - MinCoords.x), (int)(coord.y - MinCoords.y)];
        }

        [OnDeserialized]
        public void OnInitialized(StreamingContext context)
        {
            InitTilePositions();
        }

        public SerializableTerrainTile[,] GetAllTiles()
        {
            // The clone copies the tile structs, so changes to the returned array do not reach
            // this chunk.
            return (SerializableTerrainTile[,])Tiles.Clone();
        }

        private void InitTilePositions()
        {
            for(int y = 0; y < Tiles.GetLength(1); ++y)
            {
                for(int x = 0; x < Tiles.GetLength(0); ++x)
                {
                    Tiles[x, y].SetPosition(new MapCoord(x + MinCoords.x, y + MinCoords.y));
                }
            }
        }
    }
}
