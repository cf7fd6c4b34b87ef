/*
 * Splits a list of tiles into fixed-size batches and runs each batch as a deferred task on the
 * inputs' scheduler, so per-tile constraints are evaluated in parallel. Subclasses supply per-tile
 * cost and gradient. Results go into shared flat lists indexed y*width+x, and each task writes
 * only the slots of tiles in its own batch. For costs, each task also collects the tiles that
 * contributed cost; these sets are merged under a lock, and ComputeCosts waits for all tasks
 * before summing costs over the merged set.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Class which breaks the tiles with cost into batches. Then, the
    /// solving of the terrain can be broken out into different threads.
    /// 
    /// This term calculates the cost for each individual tile.
    /// </summary>
    internal abstract class MultiTaskIndividualTerrainConstraint : ITerrainConstraint
    {
        /// <summary>
        /// Batch size: 25000 tiles give ceil(2.5) = 3 tasks covering indices 0-9999, 10000-19999
        /// and 20000-24999.
        /// </summary>
        private int NUM_TILES_PER_THREAD = 10000;

        /// <summary>
        /// Replaced on each run; it holds the promises that run waits on.
        /// </summary>
        private List<IPromise> m_tasks;

        protected abstract float GetCost(ComputationInputs inputs, MapCoord currCoord, HashSet<MapCoord> tilesContributingCost);
        protected abstract float GetGradient(ComputationInputs inputs, MapCoord currCoord);

        public float ComputeCosts(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<MapCoord> tilesWithCost, out ICollection<MapCoord> resultTilesWithCost, IList<float> costs)
        {
            RunThreadsToComputeCost(inputs, currState, costs, tilesWithCost, out resultTilesWithCost);
            // The total covers only tiles reported as contributing, not every tile in the input
            // list.
            return ComputeTotalCost(costs, inputs.GetWidth(), resultTilesWithCost);
        }

        private float ComputeTotalCost(IList<float> costs, int width, ICollection<MapCoord> resultTilesWithCost)
        {
            float cost = 0;
            for (IEnumerator<MapCoord> enumerator = resultTilesWithCost.GetEnumerator(); enumerator.MoveNext(); )
            {
                MapCoord tileWithCost = enumerator.Current;
                // Reads the value stored in each contributing tile's slot of the cost list.
                cost += costs[(int)tileWithCost.y * width + (int)tileWithCost.x];
            }
            return cost;
        }

        public void ComputeGradients(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<MapCoord> tilesWithCost, IList<float> gradients)
        {
            RunThreadsToComputeGradients(inputs, currState, gradients, tilesWithCost);
        }

        private void RunThreadsToComputeCost(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<float> results, IList<MapCoord> tilesWithCost, out ICollection<MapCoord> resultTilesWithCost)
        {
            ITaskScheduler scheduler = inputs.GetTaskScheduler();
            // An empty tile list gives zero tasks.
            int numThreads = (int) Math.Ceiling((double) tilesWithCost.Count/NUM_TILES_PER_THREAD);
            m_tasks = new List<IPromise>(numThreads);
            HashSet<MapCoord> newTilesWithCost = new HashSet<MapCoord>();
            for (int i = 0; i < numThreads; ++i)
            {
                // A new inputs object each iteration because the lambda captures threadInputs;
                // sharing one object would let later iterations overwrite the ranges of tasks
                // already started.
                ComputationInputs threadInputs = new ComputationInputs();
                threadInputs.mapGenInputs = inputs;
                threadInputs.state = currState;
                threadInputs.tilesWithCost = tilesWithCost;
                threadInputs.startIndex = i*NUM_TILES_PER_THREAD;
                threadInputs.endIndex = Math.Min((i+1)*NUM_TILES_PER_THREAD, tilesWithCost.Count);
                // The task returns its own set of contributing tiles, and the continuation merges
                // that set into the shared one.
                IPromise promiseToAdd = Deferred.Start(scheduler, () => GetCostForTiles(threadInputs, results))
                    .Then((IEnumerable<MapCoord> currTilesWithCost) =>
                    {
                        AddNewTilesWithCost(newTilesWithCost, currTilesWithCost);
                    });
                m_tasks.Add(promiseToAdd);
            }

            // With no tasks there is nothing to wait for, so an empty list is returned directly.
            if (m_tasks.Count == 0)
            {
                resultTilesWithCost = new List<MapCoord>();
            }
            else
            {
                // The stored promises are the continuations, so waiting on them also waits for
                // every merge, and any failure is rethrown before the merged set is returned.
                Deferred.WhenAll(m_tasks).Wait().ThrowIfFailed();
                resultTilesWithCost = newTilesWithCost;
            }
        }

        private void RunThreadsToComputeGradients(IMapGenerationInputs inputs, ITerrainGenerationState currState, IList<float> results, IList<MapCoord> tilesWithCost)
        {
            ITaskScheduler scheduler = inputs.GetTaskScheduler();
            int numThreads = (int)Math.Ceiling((double)tilesWithCost.Count / NUM_TILES_PER_THREAD);
            m_tasks = new List<IPromise>(numThreads);
            for (int i = 0; i < numThreads; ++i)
            {
                ComputationInputs threadInputs = new ComputationInputs();
                threadInputs.mapGenInputs = inputs;
                threadInputs.state = currState;
                threadInputs.tilesWithCost = tilesWithCost;
                threadInputs.startIndex = i * NUM_TILES_PER_THREAD;
                threadInputs.endIndex = Math.Min((i + 1) * NUM_TILES_PER_THREAD, tilesWithCost.Count);
                IPromise promiseToAdd = Deferred.Start(scheduler, () => GetGradientForTiles(threadInputs, results));
                m_tasks.Add(promiseToAdd);
            }

            if (m_tasks.Count == 0)
                return;
            Deferred.WhenAll(m_tasks).Wait().ThrowIfFailed();
        }

        private void AddNewTilesWithCost(HashSet<MapCoord> newTilesWithCost, IEnumerable<MapCoord> subsetToAdd)
        {
            // Continuations from different tasks can run at the same time, and HashSet is not
            // thread-safe, so merges lock on the set.
            lock (newTilesWithCost)
                newTilesWithCost.UnionWith(subsetToAdd);
        }

        private IEnumerable<MapCoord> GetCostForTiles(ComputationInputs inputs, IList<float> costs)
        {
            // A per-task set, so GetCost can add to it without locking.
            HashSet<MapCoord> tilesWithCost = new HashSet<MapCoord>();
            int width = inputs.mapGenInputs.GetWidth();

            for (int t = inputs.startIndex; t < inputs.endIndex; ++t)
            {
                MapCoord currCoord = inputs.tilesWithCost[t];
                float cost = GetCost(inputs, currCoord, tilesWithCost);
                // Each tile writes only its own slot, so tasks share the list without locks.
                costs[(int)currCoord.y * width + (int)currCoord.x] = cost;
            }

            return tilesWithCost;
        }

        private void GetGradientForTiles(ComputationInputs inputs, IList<float> gradients)
        {
            int width = inputs.mapGenInputs.GetWidth();

            for (int t = inputs.startIndex; t < inputs.endIndex; ++t)
            {
                MapCoord currCoord = inputs.tilesWithCost[t];
                gradients[(int)currCoord.y*width + (int)currCoord.x] = GetGradient(inputs, currCoord);
            }
        }

        /// <summary>
        /// Per-task bundle: startIndex is inclusive and endIndex is exclusive within tilesWithCost.
        /// </summary>
        protected class ComputationInputs
        {
            public IMapGenerationInputs mapGenInputs;
            public ITerrainGenerationState state;
            public IList<MapCoord> tilesWithCost;
            public int startIndex;
            public int endIndex;
        }
    }
}
