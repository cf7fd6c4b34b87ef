/*
 * Keeps terrain values inside the range 0 to MAX_DESIRED_TERRAIN_HEIGHT with a quadratic penalty
 * on either side, recording each out-of-range tile as contributing cost. Values below zero are
 * measured against 1 and values above the top against the top minus 1, so the pull aims past the
 * boundary into the range.
 */
using GameShared.MapGeneration;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    internal class ValidTerrainTypeConstraint : MultiTaskIndividualTerrainConstraint {
        
        //Avoid specific integer values, to keep them off cliff boundaries
        const float MAX_DESIRED_TERRAIN_HEIGHT = 3.999f;

        protected override float GetCost(ComputationInputs inputs, MapCoord currCoord, System.Collections.Generic.HashSet<MapCoord> tilesContributingCost) {
			float terrainVal = inputs.state.GetTerrain(currCoord);
			if (terrainVal < 0)
			{
                tilesContributingCost.Add(currCoord);
				// Shifted target: at -0.5 the cost is 2.25, and even just below zero it is about
				// 1.
				float diff = terrainVal - 1.0f;
				return diff * diff;
			}
			else if (terrainVal > MAX_DESIRED_TERRAIN_HEIGHT)
			{
                tilesContributingCost.Add(currCoord);
                // At 4.5, diff is 1.501 and the cost about 2.25.
                float diff = terrainVal - MAX_DESIRED_TERRAIN_HEIGHT + 1.0f;
				return diff * diff;
			}
            return 0;
		}

        protected override float GetGradient(ComputationInputs inputs, MapCoord currCoord)
        {
            float terrainVal = inputs.state.GetTerrain(currCoord);
            if (terrainVal < 0)
            {
                // Negative for every value below zero, e.g. -3 at -0.5, so subtracting it raises
                // the value.
                return 2 * (terrainVal - 1);
            }
            else if (terrainVal >= 4.0f)
            {
                // Positive here, e.g. about 3 at 4.5, so subtracting it lowers the value.
                return 2 * (terrainVal - MAX_DESIRED_TERRAIN_HEIGHT + 1.0f);
            }
            return 0;
        }
    }
}
