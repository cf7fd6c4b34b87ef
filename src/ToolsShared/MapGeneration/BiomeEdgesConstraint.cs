/*
 * Penalizes tiles whose terrain value is at least 1 and that lie on a biome edge, adding each such
 * tile to the contributing set. The cost is terrain squared and the gradient is its derivative,
 * 2*terrain; both are zero for every other tile.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    internal class BiomeEdgesConstraint : MultiTaskIndividualTerrainConstraint
    {
        protected override float GetCost(ComputationInputs inputs, MapCoord currCoord, HashSet<MapCoord> tilesContributingCost)
        {
            float terrain = inputs.state.GetTerrain(currCoord);
            
            // only do cost if it is a biome edge and also is a terrain edge
            if (terrain < 1f)
                return 0;

            IBiomeMap biomeMap = inputs.mapGenInputs.GetBiomeMap();
            if (!MapGenerationUtils.IsBiomeEdge(biomeMap, currCoord))
                return 0;

            tilesContributingCost.Add(currCoord);
            // Example: terrain 1.5 gives cost 2.25, and GetGradient returns 3 for the same tile.
            return terrain*terrain;
        }

        protected override float GetGradient(ComputationInputs inputs, MapCoord currCoord)
        {
            IBiomeMap biomeMap = inputs.mapGenInputs.GetBiomeMap();
            if (!MapGenerationUtils.IsBiomeEdge(biomeMap, currCoord))
                return 0;

            float terrain = inputs.state.GetTerrain(currCoord);
            if (terrain < 1f)
                return 0;

            return 2*terrain; 
        }
    }
}
