/*
 * Builds a rectangular block of terrain tiles and carries the byte ID atlas that the binary
 * serializer uses to encode each tile's display DID. Tiles come either from generation state plus
 * biome height offsets, or from another chunk's tiles. They are stored in a local array indexed
 * [column, row] from MinCoords, so the editing methods subtract MinCoords from world coordinates.
 */
namespace ToolsShared.MapGeneration
{
    using GameShared;
    using GameShared.Map;
    using GameShared.MapGeneration;

    public class GeneratedTerrainChunk : TerrainChunk
    {
        public IDataIDAtlas<byte> IDAtlas { get; private set; }

        internal GeneratedTerrainChunk(MapCoord minCoords, MapCoord maxCoords, IMapGenerationInputs inputs, ITerrainGenerationState generationState, IDataIDAtlas<byte> atlas)
        {
            IDAtlas = atlas;
            InitFromTerrainState(minCoords, maxCoords, inputs, generationState);
        }

        private void InitFromTerrainState(MapCoord minCoords, MapCoord maxCoords, IMapGenerationInputs inputs, ITerrainGenerationState generationState)
        {
            MinCoords = minCoords;
            MaxCoords = maxCoords;
            // Bounds are inclusive: min (32,0) and max (63,31) give a 32 by 32 tile array.
            var sizeX = (int)(maxCoords.x - minCoords.x) + 1;
            var sizeY = (int)(maxCoords.y - minCoords.y) + 1;
            Tiles = new SerializableTerrainTile[sizeX, sizeY];
            var coord = new MapCoord();
            for (var row = 0; row < sizeY; ++row)
            {
                coord.y = row + minCoords.y;
                for (var col = 0; col < sizeX; col++)
                {
                    coord.x = col + minCoords.x;
                    SerializableTerrainTile tileOverride;
                    // An input tile is used only when it is flagged IsOverride; otherwise the
                    // generated height is used even if the inputs hold a tile at that coordinate.
                    if (inputs.TryGetTerrainTile(coord, out tileOverride) && tileOverride.IsOverride)
                    {
                        Tiles[col, row] = tileOverride;
                    }
                    else
                    {
                        var offset = inputs.GetBiomeMap().GetBiomeTerrainHeightOffset(coord);
                        // The height plus the biome offset is truncated toward zero to pick the
                        // type, e.g. 2.7 + 0.5 = 3.2 becomes terrain type 3.
                        var converted = (TerrainType)(int)(generationState.GetTerrain(coord) + offset);
                        Tiles[col, row] = new SerializableTerrainTile(converted, coord);
                    }
                }
            }
        }

        public GeneratedTerrainChunk(TerrainChunk other, IDataIDAtlas<byte> atlas)
        {
            // Takes the other chunk's tiles as GetAllTiles returns them, while the bounds get new
            // MapCoord instances.
            Tiles = other.GetAllTiles();
            MinCoords = new MapCoord(other.MinCoords);
            MaxCoords = new MapCoord(other.MaxCoords);
            IDAtlas = atlas;
        }

        public void SetDisplayTile(MapCoord coord, TerrainDisplayTile tile)
        {
            // A world coordinate outside this chunk gives an out-of-range local index and throws.
            Tiles[(int)(coord.x - MinCoords.x), (int)(coord.y - MinCoords.y)].DisplayTile = tile;
        }

        /// <summary>
        /// Replaces a terrain tile at the specified location.
        /// </summary>
        /// <remarks>Does not support editing the terrain type containing the new display tile
        /// will not necessarily match the terrain type</remarks>
        public void ReplaceTerrain(SerializableTerrainTile tile)
        {
            // The tile's own Extents position decides which slot it replaces.
            Tiles[(int)(tile.Extents.X - MinCoords.x), (int)(tile.Extents.Y - MinCoords.y)] = tile;
        }
    }
}
