/*
 * Base for terrain constraints that cost each tile on its own. Subclasses supply per-tile GetCost
 * and GetGradient, and the two area methods sweep the inclusive rectangle from minCoord to
 * maxCoord, writing each result into a flat row-major array.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Terrain cost function which costs each individual tile. This means that most of the code for the
    /// optimization does not be too complex.
    /// </summary>
    internal abstract class IndividualTileBasedConstraint : MultiTaskTerrainConstraint
    {
        protected abstract float GetCost(ComputationInputs inputs, MapCoord currCoord);
        protected abstract float GetGradient(ComputationInputs inputs, MapCoord currCoord);

        protected override void ComputeCostsInArea(ComputationInputs inputs, IList<float> costs)
        {
            int width = inputs.mapGenInputs.GetWidth();

            MapCoord currCoord = new MapCoord();
            for (int y = (int)inputs.minCoord.y; y <= inputs.maxCoord.y; ++y)
            {
                currCoord.y = y;
                for (int x = (int)inputs.minCoord.x; x <= inputs.maxCoord.x; ++x)
                {
                    currCoord.x = x;
                    float cost = GetCost(inputs, currCoord);
                    // Row-major over the full map width, so the list needs width*height entries
                    // and x, y are map coordinates, not offsets into the rectangle. Example: with
                    // width 100, tile (5,2) goes to index 205.
                    costs[y*width + x] = cost;
                }
            }
        }
        protected override void ComputeGradientsInArea(ComputationInputs inputs, IList<float> gradients)
        {
            int width = inputs.mapGenInputs.GetWidth();

            MapCoord currCoord = new MapCoord();
            for (int y = (int)inputs.minCoord.y; y <= inputs.maxCoord.y; ++y)
            {
                currCoord.y = y;
                for (int x = (int)inputs.minCoord.x; x <= inputs.maxCoord.x; ++x)
                {
                    currCoord.x = x;
                    float gradient = GetGradient(inputs, currCoord);
                    // Same indexing as costs, so the gradient list needs the same size as the cost
                    // list.
                    gradients[y * width + x] = gradient;
                }
            }
        }
    }
}
