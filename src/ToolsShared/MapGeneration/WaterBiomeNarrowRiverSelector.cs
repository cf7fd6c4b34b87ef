/*
 * Turns a corner into GroundRoad when the current type and every option are Water; otherwise it
 * uses the base highest-type selection.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class WaterBiomeNarrowRiverSelector : HighestTerrainTypeSelector
    {
        public override TerrainType SelectTerrainType(TerrainType currentType, IEnumerable<KeyValuePair<MapCoord, TerrainType>> selectionOptions)
        {
            // With an empty option list, a Water tile still yields GroundRoad.
            bool allWater = currentType == TerrainType.Water;

            foreach (KeyValuePair<MapCoord, TerrainType> option in selectionOptions)
            {
                if (option.Value != TerrainType.Water)
                {
                    allWater = false;
                    // One non-Water option is enough to decide, so the scan stops there.
                    break;
                }
            }
            if (allWater)
                return TerrainType.GroundRoad;
            return base.SelectTerrainType(currentType, selectionOptions);
        }
    }
}
