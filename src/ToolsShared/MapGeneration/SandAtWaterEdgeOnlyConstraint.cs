/*
 * Penalises beach tiles whose terrain value is below 1, unless the tile lies on a biome edge,
 * using a quadratic cost measured from 2. Cost and gradient share IsCostZero, so a tile is either
 * penalised by both or ignored by both, and penalised tiles are also recorded in the set of tiles
 * contributing cost.
 */
using GameShared.MapGeneration;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    internal class SandAtWaterEdgeOnlyConstraint : MultiTaskIndividualTerrainConstraint {
        /// <summary>
        /// Returns true to exempt the tile: any non-beach biome, any value of 1 or more, or a beach
        /// tile on a biome edge.
        /// </summary>
        bool IsCostZero(ComputationInputs inputs, MapCoord currCoord, float terrainVal)
        {
            IBiomeMap biomeMap = inputs.mapGenInputs.GetBiomeMap();
            Biome currBiome = biomeMap.GetBiome(currCoord);
            if (currBiome != Biome.Beach)
                return true;

            if (terrainVal >= 1)
                return true;

            bool isBiomeEdge = MapGenerationUtils.IsBiomeEdge(biomeMap, currCoord);
            if (isBiomeEdge)
                return true;

            return false;
        }

        protected override float GetCost(ComputationInputs inputs, MapCoord currCoord, System.Collections.Generic.HashSet<MapCoord> tilesContributingCost) {
            float terrainVal = inputs.state.GetTerrain(currCoord);
            if (IsCostZero(inputs, currCoord, terrainVal))
                return 0;

            tilesContributingCost.Add(currCoord);
			// For a value of 0.5, dif is 1.5 and the cost is 2.25.
			float dif = 2 - terrainVal;
			return dif * dif;
        }

        protected override float GetGradient(ComputationInputs inputs, MapCoord currCoord)
        {
            float terrainVal = inputs.state.GetTerrain(currCoord);
            if (IsCostZero(inputs, currCoord, terrainVal))
                return 0;

            // Derivative of (2 - v) squared; at 0.5 it is -3, and since the phase subtracts
            // gradients the value rises.
            return 2 * terrainVal - 4;
        }
    }
}
