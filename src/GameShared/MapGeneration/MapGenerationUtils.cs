/*
 * Provides helpers that derive map size from the biome map and relate biomes, terrain types and
 * tiles for generation code. Width and height are one more than the biome map's maximum coordinate
 * because coordinates start at zero. Terrain type values are grouped in blocks of
 * MAX_TERRAIN_HEIGHT per biome, and both the height offset and the same-biome test depend on that
 * layout. The terrain tile lookup blocks on a deferred layer query, so it must not be called where
 * waiting is not allowed.
 */
using GameShared.Map;
using System;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace GameShared.MapGeneration
{
    public static class MapGenerationInputExtensions
    {
        public static MapCoord GetMaxCoords(this IMapGenerationInputs inputs)
        {
            return inputs.GetBiomeMap().GetMaxCoords();
        }

        public static int GetWidth(this IMapGenerationInputs inputs)
        {
            // Example: a maximum x of 99 gives a width of 100; the cast truncates any fraction
            // first.
            return (int)GetMaxCoords(inputs).x + 1;
        }

        public static int GetHeight(this IMapGenerationInputs inputs)
        {
            return (int)GetMaxCoords(inputs).y + 1;
        }
    }

    public static class MapGenerationUtils
    {
        public const int MAX_TERRAIN_HEIGHT = 4;
        //          8
        //         6|
        //         5|
        //      4  3|  2
        //  3\------------
        //    \    |    |
        //     \   |    |
        //      \  |    |
        //The angle from 3 (the centre of the tile) to 4 (the corner of the tile)
        //Can be used to determine whether a marker middle is on a tile, and what corner of the
        //tile it is nearest on it
        //
        //cos(angle) = adjacent / hypotenuse 
        //sin(3/4) = 1 / radius
        public const float DIST_TO_TILE_CORNER = 0.707f;

        /// <summary>
        /// Added to the map's maximum coordinates before comparing with the terrain layer's
        /// Extents.Max, whose bounds run one unit past the last tile.
        /// </summary>
        private static readonly MapCoord ExtentsOffset = new MapCoord(1, 1);

        public static int GetBiomeTerrainHeightOffset(this IBiomeMap biomeMap, MapCoord loc)
        {
            // Example: a biome value of 2 gives an offset of 8, the first terrain value in that
            // biome's block.
            return MAX_TERRAIN_HEIGHT * (int)biomeMap.GetBiome(loc);
        }

        public static bool AreSameBiome(TerrainType terrain, TerrainType otherTerrain)
        {
            // Integer division discards the height within the block, so terrain values 8 through
            // 11 all give biome 2.
            int terrainBiome = (int)terrain / MAX_TERRAIN_HEIGHT;
            int otherTerrainBiome = (int)otherTerrain / MAX_TERRAIN_HEIGHT;
            return terrainBiome == otherTerrainBiome;
        }

        public static bool IsBiomeEdge(IBiomeMap map, MapCoord coord)
        {

            var mapSize = map.GetMaxCoords();
            Biome biome = map.GetBiome(coord);
            MapCoord otherTileCoord = new MapCoord(coord);
            // Checks the up to eight neighbours and skips those outside 0 to max, so the map
            // border itself never counts as a biome edge.
            for (int i = -1; i <= 1; i++)
            {
                otherTileCoord.y = coord.y + i;
                if (otherTileCoord.y < 0 || otherTileCoord.y > mapSize.y) continue;
                for (int j = -1; j <= 1; j++)
                {
                    otherTileCoord.x = coord.x + j;
                    if (otherTileCoord == coord) continue;
                    if (otherTileCoord.x < 0 || otherTileCoord.x > mapSize.x) continue;

                    var otherBiome = map.GetBiome(otherTileCoord);
                    if (otherBiome != biome) return true;
                }
            }
            return false;
        }

        public static IList<MapCoord> GetAllTiles(IMapGenerationInputs inputs)
        {
            int width = inputs.GetWidth();
            int height = inputs.GetHeight();
            // Row-major order: tile (x, y) is stored at index y * width + x, so on a map 3 wide,
            // tile (2, 1) is at index 5.
            IList<MapCoord> ret = new MapCoord[width * height];
            for (int i = 0; i < inputs.GetHeight(); i++)
            {
                for (int j = 0; j < inputs.GetWidth(); j++)
                {
                    ret[i * width + j] = new MapCoord(j, i);
                }
            }
            return ret;
        }

        public static bool TryGetTerrainTile(this IMapGenerationInputs inputs, MapCoord coord, out SerializableTerrainTile tile)
        {
            IMapLayer terrainLayer;
            // Returns false instead of throwing when no terrain layer exists yet.
            if (!inputs.GeneratedMap.TryGetLayer(MapLayerType.Terrain, out terrainLayer))
            {
                tile = SerializableTerrainTile.Empty;
                return false;
            }

            // A terrain layer whose extents do not match the current map size is treated as
            // absent.
            if (inputs.GetMaxCoords() + ExtentsOffset != terrainLayer.Extents.Max)
            {
                tile = SerializableTerrainTile.Empty;
                return false;
            }

            var promise = terrainLayer.GetObjectsAtDeferred(coord);            
            // Blocks until the deferred query completes; a failed query surfaces here rather than
            // as a false return.
            promise.Wait().ThrowIfFailed();
            var tileEnumerator = promise.Result.GetEnumerator();
            // The first object found is taken as the tile; no object counts as missing.
            if (!tileEnumerator.MoveNext())
            {
                tile = SerializableTerrainTile.Empty;
                return false;
            }
            // The cast requires that the objects in the terrain layer are SerializableTerrainTile;
            // any other type throws InvalidCastException.
            tile = (SerializableTerrainTile)tileEnumerator.Current;
            return true;
        }

        public static float CalculateRadiusOfRect(this IMapObject mapObj)
        {
            float radius = 0f;
            MapCoord center = mapObj.Extents.Center;
            MapCoord max = mapObj.Extents.Max;
            float horizLength = max.x - center.x;
            float vertLength = max.y - center.y;
            // This is the distance from the centre to the max corner, which is half the diagonal;
            // a 2 by 2 rectangle gives sqrt(1 + 1) ≈ 1.414.
            radius = (float)Math.Sqrt(horizLength * horizLength + vertLength * vertLength);
            return radius;
        }
                
        public static float Lerp(float minValue, float maxValue, float actualValue)
        {
            // Clamps t to the range 0 to 1, so Lerp(10, 20, 1.5) returns 20.
            var normalized = (float)Math.Min(1d, Math.Max(0d, (double)actualValue));
            return LerpUnclamped(minValue, maxValue, normalized);
        }

        public static float LerpUnclamped(float minValue, float maxValue, float actualValue)
        {
            // Does not clamp, so LerpUnclamped(10, 20, 1.5) gives 25, and a negative t
            // extrapolates below minValue.
            return minValue + (maxValue - minValue) * (float)actualValue;
        }                      
    }
}
