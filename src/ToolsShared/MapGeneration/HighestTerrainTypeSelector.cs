/*
 * Picks the highest TerrainType value among the current type and the options that the utility
 * reports as being in the same biome as the running result.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class HighestTerrainTypeSelector : ITerrainConsensusFinder
    {
        public virtual TerrainType SelectTerrainType(TerrainType currentType, IEnumerable<KeyValuePair<MapCoord,TerrainType>> selectionOptions)
        {
            TerrainType result = currentType;

            foreach (KeyValuePair<MapCoord, TerrainType> option in selectionOptions)
            {
                TerrainType curr = option.Value;
                // Each option is compared with the running result, not the starting type, so
                // accepting one option can change which later options qualify.
                if (!MapGenerationUtils.AreSameBiome(result, curr))
                {
                    continue;
                }
                result = GetMaxTerrain(result, curr);
            }

            return result;
        }

        private TerrainType GetMaxTerrain(TerrainType lhs, TerrainType rhs)
        {
            return lhs < rhs ? rhs : lhs;
        }
    }
}
