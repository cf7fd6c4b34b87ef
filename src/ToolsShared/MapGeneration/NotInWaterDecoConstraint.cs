using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Constraints deco objects to be not in water.
    /// Deco will no longer budge to avoid water if it has spent its mobility allotment doing so.
    /// </summary>
    internal class NotInWaterDecoConstraint : BasePerObjectDecoConstraint
    {
        #region BasePerObjectDecoConstraint

        /// <summary>
        /// The cost is the sum over every water tile under the deco's extents, so a deco
        /// overlapping more water scores higher and the optimizer sees it as worse.
        /// </summary>
        protected override float GetCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs)
        {
            float tileAvoidanceRadius = RADIUS_AROUND_TILE_CENTER;
            return GetCostWithAvoidanceRadius(decoObject, objectMetadata, inputs, tileAvoidanceRadius);
        }

        /// <summary>
        /// Shared by the ordinary cost and the critical cost, which differ only in the radius added
        /// around each tile center.
        /// </summary>
        private float GetCostWithAvoidanceRadius(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, float tileAvoidanceRadius)
        {
            IBiomeMap biomeMap = inputs.MapGenInputs.GetBiomeMap();
            MapCoord collisionTileCoord = new MapCoord(0, 0);
            MapCoord maxCoord = inputs.MapGenInputs.GetMaxCoords();

            // For all biome tiles in the deco object's extents, check for in-water and add cost if they are.
            float cost = 0;
            // Min is truncated to an int and the loop runs while below Max, so a deco one tile
            // wide visits exactly one tile row and column.
            for (int y = (int)decoObject.Extents.Min.y; y < decoObject.Extents.Max.y; ++y)
            {
                // Adding HALF_TILE_SIZE samples the tile center rather than its corner; e.g. y = 3
                // samples 3.5, unless that passes maxCoord.y.
                collisionTileCoord.y = System.Math.Min(y + HALF_TILE_SIZE, maxCoord.y); // This clamp is a fallback intended to eliminate erroneous results in the event that a deco is placed by the user in an illegal location.
                for (int x = (int)decoObject.Extents.Min.x; x < decoObject.Extents.Max.x; ++x)
                {
                    collisionTileCoord.x = System.Math.Min(x + HALF_TILE_SIZE, maxCoord.x);  // This clamp is a fallback intended to eliminate erroneous results in the event that a deco is placed by the user in an illegal location.
                    Biome biomeAtTile = biomeMap.GetBiome(collisionTileCoord);
                    cost += GetCostFromTile(decoObject, objectMetadata, collisionTileCoord, biomeAtTile, tileAvoidanceRadius);
                }
            }
            return cost;
        }

        private float GetCostFromTile(IMapObject decoObject, DecoObjectMetadata objectMetadata, MapCoord tileCoord, Biome biomeAtTile, float tileAvoidanceRadius)
        {
            float cost = 0;
            if (biomeAtTile == Biome.Water)
            {
                // The deco's own MinRadius is added to the tile radius, so a wider deco keeps a
                // larger clearance from the same water tile.
                float avoidanceRadius = objectMetadata.MinRadius + tileAvoidanceRadius;
                cost += DecoConstraintUtils.GetCostForProximity(decoObject, tileCoord, avoidanceRadius);
            }
            return cost;
        }

        #endregion

        #region BaseDecoConstraint

        /// <summary>
        /// Uses the critical radius in place of the ordinary one; criticalViolatorsSoFar is not
        /// read here.
        /// </summary>
        protected override float GetCriticalViolationCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, System.Collections.Generic.IDictionary<IMapObject, float> criticalViolatorsSoFar)
        {
            float tileAvoidanceRadius = CRITICAL_RADIUS_AROUND_TILE_CENTER;
            return this.GetCostWithAvoidanceRadius(decoObject, objectMetadata, inputs, tileAvoidanceRadius);
        }

        /// <summary>
        /// Returns true only if at least one water tile yields a gradient; the gradient is the
        /// plain sum of the tile gradients, so more water tiles give a longer push.
        /// </summary>
        protected override bool TryGetGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, out System.Collections.Generic.HashSet<IMapObject> decoObjectsContributing, out MapCoord gradient)
        {
            gradient = default;
            bool foundOneInWater = false;
            // The set stays null because only this deco's own position affects the cost.
            decoObjectsContributing = null; // No deco objects can contribute, because the only way to lower cost is to move yourself.

            IBiomeMap biomeMap = inputs.MapGenInputs.GetBiomeMap();
            MapCoord collisionTileCoord = new MapCoord(0, 0);
            MapCoord maxCoord = inputs.MapGenInputs.GetMaxCoords();

            // For all biome tiles in the deco object's extents, check for in-water and add cost if they are.
            for (int y = (int)decoObject.Extents.Min.y; y < decoObject.Extents.Max.y; ++y)
            {
                collisionTileCoord.y = System.Math.Min(y + HALF_TILE_SIZE, maxCoord.y); // This clamp is a fallback intended to eliminate erroneous results in the event that a deco is placed by the user in an illegal location.
                for (int x = (int)decoObject.Extents.Min.x; x < decoObject.Extents.Max.x; ++x)
                {
                    collisionTileCoord.x = System.Math.Min(x + HALF_TILE_SIZE, maxCoord.x);  // This clamp is a fallback intended to eliminate erroneous results in the event that a deco is placed by the user in an illegal location.
                    Biome biomeAtTile = biomeMap.GetBiome(collisionTileCoord);
                    MapCoord tileGradient;
                    if (this.TryGetGradientFromTile(decoObject, objectMetadata, collisionTileCoord, biomeAtTile, out tileGradient))
                    {
                        foundOneInWater = true;
                        // Add to pot; don't normalize.
                        gradient += tileGradient;
                    }
                }
            }

            return foundOneInWater;
        }

        /// <summary>
        /// Always uses RADIUS_AROUND_TILE_CENTER, so the gradient does not depend on which radius
        /// the cost was computed with.
        /// </summary>
        private bool TryGetGradientFromTile(IMapObject decoObject, DecoObjectMetadata objectMetadata, MapCoord tileCoord, Biome biomeAtTile, out MapCoord gradient)
        {
            if (biomeAtTile == Biome.Water)
            {
                float avoidanceRadius = objectMetadata.MinRadius + RADIUS_AROUND_TILE_CENTER;
                return DecoConstraintUtils.TryGetGradientByProximity(decoObject, tileCoord, avoidanceRadius, out gradient);
            }
            else
            {
                gradient = default;
                return false;
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Inset to get proper center coordinates.
        /// </summary>
        private float HALF_TILE_SIZE = 0.5f;
        /// <summary>
        /// How big a circle around each of the 4 tile corners to check for water. It should be the same as the HUD grid borders, which is currently -0.5 to +0.5 (so a radius or 0.707).
        /// </summary>
        private float RADIUS_AROUND_TILE_CENTER = 0.707f;
        /// <summary>
        /// Radius at which it's too late to nudge deco out of the ocean to make way for a player or enemy, so we don't even want to bother solving that issue.
        /// </summary>
        private float CRITICAL_RADIUS_AROUND_TILE_CENTER = 0.707f;

        #endregion
    }
}
