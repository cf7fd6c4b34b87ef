/*
 * Penalizes steep steps between a tile and its eight surrounding neighbors, so neighboring terrain
 * values stay within about half a unit of each other. For each in-map neighbor whose difference
 * reaches the threshold, GetCost adds half the squared difference and records both tiles as
 * contributing. GetGradient sums the signed differences over the same neighbors, which is the
 * derivative of those half-squares with respect to the center tile.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    internal class ConnectsToAdjacentTilesConstraint : MultiTaskIndividualTerrainConstraint
    {
        /// <summary>
        /// Differences below this value are free, so a difference of 0.5 already counts.
        /// </summary>
        private const float MAX_NEIGHBOR_DIFFERENCE = 0.49999f;
        
        /// <summary>
        /// Four diagonal offsets, then four orthogonal ones; the order doesn't change the summed
        /// cost or gradient.
        /// </summary>
        private static readonly List<MapCoord> NEIGHBOR_OFFSETS = new List<MapCoord>
        {
            new MapCoord(-1, -1),
            new MapCoord(-1, 1),
            new MapCoord(1, -1),
            new MapCoord(1, 1),
            new MapCoord(-1, 0),
            new MapCoord(0, 1),
            new MapCoord(0, -1),
            new MapCoord(1, 0)
        };

        protected override float GetCost(ComputationInputs inputs, MapCoord coord, HashSet<MapCoord> tilesContributingCost)
        {
            int width = inputs.mapGenInputs.GetWidth();
            int height = inputs.mapGenInputs.GetHeight();
            float terrain = inputs.state.GetTerrain(coord);
            float cost = 0f;
            MapCoord currCoord = new MapCoord();
            for (int n = 0; n < NEIGHBOR_OFFSETS.Count; ++n)
            {
                currCoord.x = coord.x + NEIGHBOR_OFFSETS[n].x;
                currCoord.y = coord.y + NEIGHBOR_OFFSETS[n].y;
                if (IsOutsideMap(currCoord, width, height))
                    continue;
                float diff = Math.Abs(inputs.state.GetTerrain(currCoord) - terrain);
                if (diff < MAX_NEIGHBOR_DIFFERENCE)
                    continue;
                tilesContributingCost.Add(currCoord);
                // Example: terrain 3 next to a neighbor at 1 gives diff 2 and a segment cost of
                // 2*2/2 = 2.
                float segmentCost = diff*diff/2;
                cost += segmentCost;
            }

            // The center tile is recorded only when at least one neighbor added cost.
            if (cost > 0)
                tilesContributingCost.Add(coord);

            return cost;
        }

        protected override float GetGradient(ComputationInputs inputs, MapCoord coord)
        {
            int width = inputs.mapGenInputs.GetWidth();
            int height = inputs.mapGenInputs.GetHeight();
            float terrain = inputs.state.GetTerrain(coord);
            float cost = 0f;
            for (int n = 0; n < NEIGHBOR_OFFSETS.Count; ++n)
            {
                MapCoord currCoord = new MapCoord(coord.x + NEIGHBOR_OFFSETS[n].x, coord.y + NEIGHBOR_OFFSETS[n].y);
                if (IsOutsideMap(currCoord, width, height))
                    continue;
                float currTerrain = inputs.state.GetTerrain(currCoord);
                float diff = Math.Abs(terrain - currTerrain);
                if (diff < MAX_NEIGHBOR_DIFFERENCE)
                    continue;
                // Signed, not absolute: with terrain 3 and neighbor 1 this adds +2, and with
                // terrain 1 and neighbor 3 it adds -2.
                cost += (terrain - currTerrain);
            }
            return cost;
        }

        /// <summary>
        /// Bounds are half-open: x runs from 0 to width-1 and y from 0 to height-1.
        /// </summary>
        private static bool IsOutsideMap(MapCoord coord, int width, int height)
        {
            return coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height;
        }
    }
}
