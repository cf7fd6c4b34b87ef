using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Constraints deco objects to not intersect with ledges.
    /// </summary>
    /// <remarks>
    /// Deco will no longer budge to avoid ledges if it runs out of mobility doing so.
    /// </remarks>
    internal class NotOnLedgeDecoConstraint : BasePerObjectDecoConstraint
    {
        #region BasePerObjectDecoConstraint

        /// <summary>
        /// Sums the cost over the ledge tiles in the terrain layer that overlap the deco's extents.
        /// </summary>
        protected override float GetCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs)
        {
            float tileAvoidanceRadius = RADIUS_AROUND_TILE_CENTER;
            return this.GetCostWithAvoidanceRadius(decoObject, objectMetadata, inputs, tileAvoidanceRadius);
        }

        /// <summary>
        /// Cost is measured against the terrain tile's extents center, so no half-tile offset is
        /// added here.
        /// </summary>
        private float GetCostOfTerrainTile(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject terrainTile, float tileAvoidanceRadius)
        {
            float cost = 0;
            if (TerrainTileMetadataTable.IsTileALedge(terrainTile)) // Could be deep ravine or tall ledge
            {
                float avoidanceRadius = objectMetadata.MinRadius + tileAvoidanceRadius;
                cost += DecoConstraintUtils.GetCostForProximity(decoObject, terrainTile.Extents.Center, avoidanceRadius);
            }
            return cost;
        }

        #endregion

        #region BaseDecoConstraint

        /// <summary>
        /// The critical cost reuses the same search with the critical radius; the violators found
        /// so far are ignored.
        /// </summary>
        protected override float GetCriticalViolationCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, System.Collections.Generic.IDictionary<IMapObject, float> criticalViolatorsSoFar)
        {
            float tileAvoidanceRadius = CRITICAL_RADIUS_AROUND_TILE_CENTER;
            return this.GetCostWithAvoidanceRadius(decoObject, objectMetadata, inputs, tileAvoidanceRadius);
        }

        private float GetCostWithAvoidanceRadius(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, float tileAvoidanceRadius)
        {
            float cost = 0;

            ILayeredMap layeredMap = inputs.MapGenInputs.GeneratedMap;
            IMapLayer terrainLayer = layeredMap.GetLayer(MapLayerType.Terrain);
            MapRect searchRect = this.GetSearchArea(decoObject);
            foreach (IMapObject terrainTile in DecoGenUtils.GetObjectsInAreaDeferred(terrainLayer, searchRect))
            {
                cost += GetCostOfTerrainTile(decoObject, objectMetadata, terrainTile, tileAvoidanceRadius);
            }
            return cost;
        }

        /// <summary>
        /// Returns true if any ledge tile produced a gradient.
        /// </summary>
        protected override bool TryGetGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, out System.Collections.Generic.HashSet<IMapObject> decoObjectsContributing, out MapCoord gradient)
        {
            decoObjectsContributing = null;
            gradient = default;
            bool foundAtLeastOneTileWithLedge = false;

            ILayeredMap layeredMap = inputs.MapGenInputs.GeneratedMap;
            IMapLayer terrainLayer = layeredMap.GetLayer(MapLayerType.Terrain);
            MapRect searchRect = this.GetSearchArea(decoObject);
            foreach (IMapObject terrainTile in DecoGenUtils.GetObjectsInAreaDeferred(terrainLayer, searchRect))
            {
                MapCoord tileGradient;
                if (TryGetGradientForTerrainTile(decoObject, objectMetadata, terrainTile, out tileGradient))
                {
                    foundAtLeastOneTileWithLedge = true;
                }

                // Added even when the tile gave no gradient; every path of
                // TryGetGradientForTerrainTile assigns the out value, so non-ledge tiles add
                // default.
                gradient += tileGradient; // Don't normalize; add to pot.
            }

            return foundAtLeastOneTileWithLedge;
        }

        private bool TryGetGradientForTerrainTile(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject terrainTile, out MapCoord gradient)
        {
            if (TerrainTileMetadataTable.IsTileALedge(terrainTile)) // Could be deep ravine or tall ledge
            {
                float avoidanceRadius = objectMetadata.MinRadius + RADIUS_AROUND_TILE_CENTER;
                return DecoConstraintUtils.TryGetGradientByProximity(decoObject, terrainTile.Extents.Center, avoidanceRadius, out gradient);
            }
            else
            {
                gradient = default;
                return false;
            }
        }

        /// <summary>
        /// Gets the search area, i.e. the area that may contain ledges to avoid.
        /// </summary>
        /// <param name="decoObject">Deco for which to get a search area.</param>
        /// <returns>Search area in map coordinates.</returns>
        private MapRect GetSearchArea(IMapObject decoObject)
        {
            return decoObject.Extents;
        }
        #endregion

        #region Constants

        /// <summary>
        /// How big a circle around each of the 4 tile corners to check for ledges. It should be the same as the HUD grid borders, which is currently -0.5 to +0.5 (so a radius or 0.707).
        /// </summary>
        private float RADIUS_AROUND_TILE_CENTER = 0.707f;
        /// <summary>
        /// Radius at which it's too late to nudge deco off a ledge to make way for a player or enemy, so we don't even want to bother solving that issue.
        /// </summary>
        private float CRITICAL_RADIUS_AROUND_TILE_CENTER = 0.707f;

        #endregion
    }
}
