using System;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class DecoConstraintUtils
    {
        // Higher values will result in tighter distances between constrained and constrainers, but will take longer to run.
        // This moves it just outside of the "desired" distance.
        private const float DISTANCE_COST_BIAS_CONSTANT = 1.25f;

        /// <summary>
        /// The cost is zero beyond desiredDist; inside it, the cost is (1.25 * desiredDist -
        /// dist)^2. For example, desiredDist 4 and dist 2 give (5 - 2)^2 = 9.
        /// </summary>
        public static float GetCostForProximity(IMapObject decoObject, MapCoord otherPoint, float desiredDist)
        {
            float distSquared = MapCoordUtils.GetDistSquared(decoObject.Extents.Center, otherPoint);
            float desiredDistSquared = desiredDist * desiredDist;
            if (distSquared > desiredDistSquared)
            {
                return 0f;
            }
            // The bias means the cost at the threshold itself is (0.25 * desiredDist)^2, not 0, so
            // objects are pushed just past it.
            float scaledDist = (desiredDist * DISTANCE_COST_BIAS_CONSTANT) - (float)Math.Sqrt(distSquared);
            return scaledDist * scaledDist;
        }

        public static bool TryGetGradientByProximity(IMapObject decoObject, MapCoord otherPoint, float desiredDist, out MapCoord gradient)
        {
            float distSquared = MapCoordUtils.GetDistSquared(decoObject.Extents.Center, otherPoint);
            float desiredDistSquared = desiredDist * desiredDist;
            if (distSquared > desiredDistSquared)
            {
                gradient = new MapCoord();
                return false;
            }
            float dist = (float)Math.Sqrt(distSquared);
            if (dist == 0)
            {
                // avoid divide by 0, because a gradient of (infinity,infinity) is just not really helpful
                dist = float.Epsilon;
            }
            float xDist = otherPoint.x - decoObject.Extents.Center.x;
            float yDist = otherPoint.y - decoObject.Extents.Center.y;

            // This is the derivative of the proximity cost with respect to the object's center.
            // Positive values point toward otherPoint, and the updaters negate them to push the
            // object away.
            float xGradient = (2 * xDist * ((desiredDist * DISTANCE_COST_BIAS_CONSTANT) - dist)) / dist;
            float yGradient = (2 * yDist * ((desiredDist * DISTANCE_COST_BIAS_CONSTANT) - dist)) / dist;
            gradient = new MapCoord(xGradient, yGradient);
            return true;
        }

        public static float GetCostByDistanceOverThreshold(IMapObject decoObject, MapCoord otherPoint, float desiredDistance)
        {
            float distSquared = MapCoordUtils.GetDistSquared(decoObject.Extents.Center, otherPoint);
            float desiredDistSquared = desiredDistance * desiredDistance;
            if (distSquared < desiredDistSquared)
            {
                return 0f;
            }
            // The cost is zero inside desiredDistance and grows linearly past it. For example,
            // dist 4 and desiredDistance 4 give 4 * 1.25 - 4 = 1.
            return (float)Math.Sqrt(distSquared) * DISTANCE_COST_BIAS_CONSTANT - desiredDistance;
        }

        public static bool TryGetGradientByDistanceOverThreshold(IMapObject decoObject, MapCoord otherPoint, float desiredDist, out MapCoord gradient)
        {
            float distSquared = MapCoordUtils.GetDistSquared(decoObject.Extents.Center, otherPoint);
            float desiredDistSquared = desiredDist * desiredDist;
            if (distSquared < desiredDistSquared)
            {
                gradient = new MapCoord();
                return false;
            }
            float dist = (float)Math.Sqrt(distSquared);
            if (dist == 0)
            {
                // avoid divide by 0, because a gradient of (infinity,infinity) is just not really helpful
                dist = float.Epsilon;
            }
            float xDist = decoObject.Extents.Center.x - otherPoint.x;
            float yDist = decoObject.Extents.Center.y - otherPoint.y;

            // The DISTANCE_COST_BIAS_CONSTANT helps to push the object past the threshold, but slows the optimizer
            // with a value that is too high.
            float xGradient = (DISTANCE_COST_BIAS_CONSTANT * xDist) / dist;
            float yGradient = (DISTANCE_COST_BIAS_CONSTANT * yDist) / dist;
            gradient = new MapCoord(xGradient, yGradient);
            return true;
        }
    }
}
