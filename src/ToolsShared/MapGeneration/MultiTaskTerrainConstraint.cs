/*
 * Splits a terrain constraint's cost and gradient work into 100 by 100 tile regions and runs one
 * task per region on the inputs' task scheduler. Subclasses supply only ComputeCostsInArea and
 * ComputeGradientsInArea; both public entry points go through RunThreads, which hands every task
 * the same results list and blocks until all of them finish. ComputeCosts then sums that whole
 * list as the constraint's total. The tile list passed in is not used for the computation and is
 * handed back unchanged as the result set.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace ToolsShared.MapGeneration
{
	internal abstract class MultiTaskTerrainConstraint : ITerrainConstraint {
        /// <summary>
        /// Region size in tiles; with the map size it sets how many tasks RunThreads starts, e.g. a
        /// 250 by 180 map gives 3 columns and 2 rows, so 6 tasks.
        /// </summary>
        private int WIDTH_OF_SINGLE_REGION = 100;
        private int HEIGHT_OF_SINGLE_REGION = 100;

        /// <summary>
        /// Promises for the most recent RunThreads call; a new list replaces it on each call.
        /// </summary>
        private List<IPromise> m_tasks;

        /// <summary>
        /// Called concurrently, once per region, with that region's inclusive bounds; all calls
        /// share the same costs list.
        /// </summary>
        protected abstract void ComputeCostsInArea(ComputationInputs inputs, IList<float> costs);

        protected abstract void ComputeGradientsInArea(ComputationInputs inputs, IList<float> gradients);

#region Constraint
		public float ComputeCosts(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<MapCoord> tilesWithCost, out ICollection<MapCoord> resultTilesWithCost, IList<float> costs) {
            RunThreads(inputs, currState, costs, ComputeCostsInArea);

            // The caller's tile list is returned as it came in; RunThreads covered the whole map
            // regardless of it.
            resultTilesWithCost = tilesWithCost;
            return ComputeTotalCost(costs);
		}

        /// <summary>
        /// Sums every entry of the list, e.g. per-tile costs 0.25, 0 and 1.5 give 1.75.
        /// </summary>
        float ComputeTotalCost(IList<float> costs)
        {
            float total = 0;
            for (int i = 0; i < costs.Count; ++i) {
                total += costs[i];
            }
            return total;
        }


		/// <summary>
		/// Same region split as ComputeCosts; tilesWithCost is ignored here as well.
		/// </summary>
		public void ComputeGradients(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<MapCoord> tilesWithCost, IList<float> gradients)
        {
            RunThreads(inputs, currState, gradients, ComputeGradientsInArea);
        }

        /// <summary>
        /// Per-task bundle; a fresh instance per region keeps each task's bounds separate.
        /// </summary>
        protected class ComputationInputs
        {
            public IMapGenerationInputs mapGenInputs;
            public ITerrainGenerationState state;
            public MapCoord minCoord;
            public MapCoord maxCoord;
        }

        void RunThreads(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<float> results, Action<ComputationInputs, IList<float>> methodToRun)
        {
            ITaskScheduler threadPool = inputs.GetTaskScheduler();
            m_tasks = new List<IPromise>();
            // Ceiling division so a partial strip at the right or bottom edge still gets a region:
            // width 250 gives 3 columns.
            int numWidthTiles = (int)Math.Ceiling((double)inputs.GetWidth() / WIDTH_OF_SINGLE_REGION);
            int numHeightTiles = (int)Math.Ceiling((double)inputs.GetHeight() / HEIGHT_OF_SINGLE_REGION);
            MapCoord maxCoords = inputs.GetMaxCoords();
            for (int tileY = 0; tileY < numHeightTiles; ++tileY)
            {
                for (int tileX = 0; tileX < numWidthTiles; ++tileX)
                {
                    MapCoord minRectCoord = new MapCoord(tileX * WIDTH_OF_SINGLE_REGION, tileY * HEIGHT_OF_SINGLE_REGION);
                    // Bounds are inclusive and clamped to the map's max coords, so with max x 249
                    // the last column spans x 200 to 249.
                    MapCoord maxRectCoord = new MapCoord()
                    {
                        x = Math.Min(minRectCoord.x + HEIGHT_OF_SINGLE_REGION - 1, maxCoords.x),
                        y = Math.Min(minRectCoord.y + HEIGHT_OF_SINGLE_REGION - 1, maxCoords.y)
                    };
                    var threadInputs = new ComputationInputs();
                    threadInputs.mapGenInputs = inputs;
                    threadInputs.state = currState;
                    threadInputs.minCoord = minRectCoord;
                    threadInputs.maxCoord = maxRectCoord;
                    // The lambda captures this iteration's threadInputs, declared inside the loop,
                    // so each task sees its own region.
                    var workTask = Deferred.Start(threadPool, () => methodToRun(threadInputs, results));
                    m_tasks.Add(workTask);
                }
            }
            // Blocks the caller until every region task completes, so results are fully written
            // when this method returns, and rethrows any region's failure.
            Deferred.WhenAll(m_tasks).Wait().ThrowIfFailed();
        }
		#endregion
    }
}
