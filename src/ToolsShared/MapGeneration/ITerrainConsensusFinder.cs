/*
 * Picks one terrain type from coordinate-keyed candidate types, given the tile's current type.
 */
using System.Collections.Generic;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public interface ITerrainConsensusFinder
    {
        TerrainType SelectTerrainType(TerrainType currentType, IEnumerable<KeyValuePair<MapCoord, TerrainType>> selectionOptions);
    }
}
