/*
 * Terrain optimization constraint: ComputeCosts fills per-tile costs, returns a float total and
 * outputs the tile set it reports, while ComputeGradients fills per-tile gradients for the given
 * tiles.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;


namespace ToolsShared.MapGeneration
{
    internal interface ITerrainConstraint
    {
        float ComputeCosts(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<MapCoord> tilesWithCost, out ICollection<MapCoord> resultTilesWithCost, IList<float> costs);
        void ComputeGradients(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<MapCoord> tilesWithCost, IList<float> gradients);
    }
}
