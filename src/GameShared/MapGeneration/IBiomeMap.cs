/*
 * Read-only contract that gives a map's maximum coordinate and the biome at a given position.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public interface IBiomeMap
    {
        MapCoord GetMaxCoords();
        Biome GetBiome(MapCoord i_pos);
    }
}
