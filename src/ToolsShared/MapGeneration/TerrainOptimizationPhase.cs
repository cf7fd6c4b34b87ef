/*
 * Shapes the terrain values by gradient descent over four constraints. Each pass sums every
 * constraint's per-tile gradient, scaled by that constraint's own step size, subtracts the sum
 * from the working tiles and then restores overridden tiles. After each pass the costs are
 * recomputed, which also narrows the working tile set to the tiles the constraints report; if
 * every average cost is acceptable the whole map is rechecked before stopping. Otherwise each step
 * size grows or shrinks from the change in that constraint's cost, for at most
 * MaxOptimizationIterations passes.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    #region Terrain Constraints
    internal class TerrainOptimizationPhase : ITerrainGenerationPhase {

        #region Required Constraints
        /// <summary>
        /// Order matters: each index here also indexes m_gradientMultipliers and m_oldCosts and is
        /// the number shown in the cost log.
        /// </summary>
        IList<ITerrainConstraint> m_constraints = new List<ITerrainConstraint> {
            new ConnectsToAdjacentTilesConstraint(),
			new BiomeEdgesConstraint(),
			new ValidTerrainTypeConstraint(),
            new SandAtWaterEdgeOnlyConstraint()
		};
        /// <summary>
        /// Per-constraint step size multiplying that constraint's gradients; starts at
        /// InitialOptimizationStepSize.
        /// </summary>
        IList<float> m_gradientMultipliers;
        #endregion

        /// <summary>
        /// Cost of each constraint from the previous pass; all zero at start, so the first update
        /// leaves every step size unchanged.
        /// </summary>
        IList<float> m_oldCosts;

        /// <summary>
        /// Working tile set for gradient steps: all tiles at start, then the union of tiles the
        /// constraints report after each cost check.
        /// </summary>
        IList<MapCoord> m_tilesWithCost;
        
        #region Helper Methods
        void InitGradientModifiers(IMapGenerationInputs inputs)
        {
            m_gradientMultipliers = new List<float>();
            for (int i = 0; i<m_constraints.Count; ++i)
            {
                m_gradientMultipliers.Add(GetLayerSettings(inputs).InitialOptimizationStepSize);
            }
        }  

        void InitOldGradientCosts()
        {
            // A fixed-length array behind the IList, so only index assignment works on it.
            m_oldCosts = new float[m_constraints.Count];
        }

        void SetOldGradientCost(int constraintIndex, float cost)
        {
            m_oldCosts[constraintIndex] = cost;
        }
        float GetOldGradientCost(int constraintIndex)
        {
            return m_oldCosts[constraintIndex];
        }
        /// <summary>
        /// Example with decrease 0.5, increase 0.2 and desired change 0.1: a rise from 100 to 110
        /// halves the step, a drop to 95 (under 10 percent) multiplies it by 1.2, and a drop to 80
        /// leaves it unchanged.
        /// </summary>
        void UpdateGradientModifiers(IMapGenerationInputs inputs, int constraintIndex, float oldCost, float newCost)
        {
			ITerrainLayerMapGenSettings layerSettings = GetLayerSettings(inputs);
			float desiredCostChange = layerSettings.DesiredPercentCostChange;
			// The 0.05 floor means one pass never shrinks a step to less than 5 percent of its
			// value.
			float DECREASE_MAX_AMOUNT = Math.Max(0.05f, 1 - layerSettings.OptimizationStepSizeDecrease);
			float INCREASE_MAX_AMOUNT = 1 + layerSettings.OptimizationStepSizeIncrease;

			float MIN_STEP = layerSettings.InitialOptimizationStepSize * layerSettings.MinCostChangeComparedToInitial;
            float MAX_STEP = layerSettings.InitialOptimizationStepSize * layerSettings.MaxCostChangeComparedToInitial;
            // No ratio can be judged from a zero previous cost, so the step is kept.
            if (oldCost == 0) {
                return;
            }
            if (newCost > oldCost)
            {
                m_gradientMultipliers[constraintIndex] = Math.Max(MIN_STEP, m_gradientMultipliers[constraintIndex] * DECREASE_MAX_AMOUNT);
            }
            else
            {

                if (newCost > oldCost * (1 - desiredCostChange))
                {
                    m_gradientMultipliers[constraintIndex] = Math.Min(MAX_STEP, m_gradientMultipliers[constraintIndex] * INCREASE_MAX_AMOUNT);
                }
            }
        }
        float GetGradientModifier(int constraintIndex)
        {
            return m_gradientMultipliers[constraintIndex];
        }

        #endregion

        #region ITerrainGenerationPhase
        public void RunPhase(IMapGenerationInputs inputs, ITerrainGenerationState state)
        {
            // Reset per run so no tile set, step size or previous cost carries over from an
            // earlier run.
            InitTilesWithCost(inputs);
            InitGradientModifiers(inputs);
            InitOldGradientCosts();
            int numOptimizationPasses = GetLayerSettings(inputs).MaxOptimizationIterations;
            for (int i = 0; i < numOptimizationPasses; ++i)
            {
                inputs.LogInfo(string.Format("Running constraint pass {0}/{1}", i+1, numOptimizationPasses));
                RunOptimizationPass(inputs, state);
                IList<float> computedCosts;
                // This check also narrows m_tilesWithCost for the next pass.
                if (AreConstraintsSatisfied(inputs, state, out computedCosts))
                {
                    inputs.LogInfo("Constraints are satisfied!");
                    break;
                }
                // Step sizes change only when the pass left some constraint unsatisfied.
                UpdateOptimizationSpeed(inputs, computedCosts);
            }
        }
        
        bool AreConstraintsSatisfied(IMapGenerationInputs inputs, ITerrainGenerationState state, out IList<float> costs)
        {
            costs = ComputeTotalCosts(inputs, state);
            // Costs from the narrowed tile set are confirmed against the full map: the set is
            // reset to all tiles and costs recomputed, and both checks must pass.
            if (AreConstraintsSatisfiedByCosts(inputs, state, costs))
            {
                InitTilesWithCost(inputs);
                costs = ComputeTotalCosts(inputs, state);
                if (AreConstraintsSatisfiedByCosts(inputs, state, costs))
                {
                    return true;
                }
            }
            return false;
        }
        void InitTilesWithCost(IMapGenerationInputs inputs)
        {
            m_tilesWithCost = MapGenerationUtils.GetAllTiles(inputs); 
        }

        void RunOptimizationPass(IMapGenerationInputs inputs, ITerrainGenerationState state)
        {
            int width = inputs.GetWidth();
            // One flat row-major buffer for the summed, scaled gradients of all constraints.
            float[] totalSum = new float[width * inputs.GetHeight()];

            for (int i=0; i<m_constraints.Count; ++i)
            {
                // Fresh zeroed buffer per constraint, so one constraint's gradients never mix into
                // another's before scaling.
                float[] constraintGradients = new float[width * inputs.GetHeight()];
                m_constraints[i].ComputeGradients(inputs, state, m_tilesWithCost, constraintGradients);
                
                float modifier = GetGradientModifier(i);
                AccumulateGradients(totalSum, constraintGradients, m_tilesWithCost, width, modifier);
            }
            ApplyGradients(inputs, state, totalSum, m_tilesWithCost);
            // Runs after the gradient step so overridden tiles end each pass at their fixed
            // values.
            EnforceOverrides(state);
        }

        /// <summary>
        /// Only working tiles are accumulated; entries for other tiles stay zero.
        /// </summary>
        void AccumulateGradients(IList<float> totalGradients, IList<float> gradients, ICollection<MapCoord> tilesWithCost, int width, float gradientScale)
        {
            foreach (var coord in tilesWithCost)
            {
                int index = GetIndexForTile(coord, width);
                totalGradients[index] += gradients[index] * gradientScale;
            }
        }

        int GetIndexForTile(MapCoord coord, int width)
        {
            // Row-major index: with width 250, coord (3, 2) maps to 503.
            return (int)coord.y * width + (int)coord.x;
        }

        void ApplyGradients(IMapGenerationInputs inputs, ITerrainGenerationState state, IList<float> totalGradients, ICollection<MapCoord> tilesWithCost)
        {
            int width = inputs.GetWidth();
            foreach (var coord in tilesWithCost)
            {
                var terrainVal = state.GetTerrain(coord);
                var gradient = totalGradients[GetIndexForTile(coord, width)];
                // Plain descent step: a tile at 0.5 with summed gradient -0.3 becomes 0.8.
                var newVal = terrainVal - gradient;
                state.SetTerrain(coord, newVal);
            }
        }

        void EnforceOverrides(ITerrainGenerationState state)
        {
            foreach (var overridePair in state.GetAllOverrides())
            {
                state.SetTerrain(overridePair.Key, overridePair.Value);
            }
        }

        ITerrainLayerMapGenSettings GetLayerSettings(IMapGenerationInputs inputs)
        {
            IMapGenerationSettings settings = inputs.Settings;
            return settings.GetLayerSettings<ITerrainLayerMapGenSettings>();
        }

        bool AreConstraintsSatisfiedByCosts(IMapGenerationInputs inputs, ITerrainGenerationState state, IList<float> computedCosts)
        {
            float maxAverageConstraintViolation = GetLayerSettings(inputs).MaxAcceptableConstraintViolation;
            bool allConstraintsSatisfied = true;
            // Averages use the full map area even when the working set is smaller.
            int numTiles = inputs.GetWidth() * inputs.GetHeight();
            for (int i=0; i<m_constraints.Count;++i)
            {
                float averageViolation = computedCosts[i] / numTiles;
                inputs.LogInfo(string.Format("Constraint {0}: Cost: {1:G5} | Average Cost: {2:G5}", i, computedCosts[i], averageViolation));
                // Does not stop at the first failure, so every constraint's cost is still logged.
                if (averageViolation > maxAverageConstraintViolation)
                {
                    allConstraintsSatisfied = false;
                }
            }
            return allConstraintsSatisfied;
        }

        float[] ComputeTotalCosts(IMapGenerationInputs inputs, ITerrainGenerationState state)
        {

            float[] costs = new float[m_constraints.Count];
            // One per-tile buffer is shared by all constraints in this call.
            float[] costArray = new float[inputs.GetWidth() * inputs.GetHeight()];
            var tilesContributing = new HashSet<MapCoord>();
            for (int i = 0; i < m_constraints.Count; ++i)
            {
                ICollection<MapCoord> constraintTiles;
                costs[i] = ComputeTotalCost(inputs, state, i, m_tilesWithCost, out constraintTiles, costArray);
                tilesContributing.UnionWith(constraintTiles);
            }
            // The working set becomes the union of the tile sets every constraint returned, with
            // duplicates collapsed by the HashSet.
            m_tilesWithCost = new List<MapCoord>(tilesContributing);
            return costs;
        }

        float ComputeTotalCost(IMapGenerationInputs inputs, ITerrainGenerationState state, int constraintIndex, IList<MapCoord> tilesWithCost, out ICollection<MapCoord> resultTilesWithCost, IList<float> costArray)
        {
            return m_constraints[constraintIndex].ComputeCosts(inputs, state, tilesWithCost, out resultTilesWithCost, costArray);
        }

        void UpdateOptimizationSpeed(IMapGenerationInputs inputs, IList<float> computedCosts)
        {
            for (int i =0; i<m_constraints.Count; ++i)
            {
                // Compares against the previous pass's cost, then stores the new one for the next
                // comparison.
                UpdateGradientModifiers(inputs, i, GetOldGradientCost(i), computedCosts[i]);
                SetOldGradientCost(i, computedCosts[i]);
            }
        }

        #endregion
    }

    #endregion
}
