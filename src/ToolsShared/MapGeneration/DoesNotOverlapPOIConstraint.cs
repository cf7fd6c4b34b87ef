/*
 * Penalizes and pushes deco objects that sit too close to points of interest on the generated
 * map's POI layer. The cost, critical-violation cost and gradient paths each query the POIs found
 * in the deco object's extents and sum one proximity term per POI. The desired centre distance is
 * the deco MinRadius plus the POI rectangle's radius. Unlike the deco-to-deco rule, every POI
 * found counts, with no self-check or type filter.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using System.Collections.Generic;

namespace ToolsShared.MapGeneration
{
    class DoesNotOverlapPOIConstraint : BasePerObjectDecoConstraint
    {
        protected override float GetCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs)
        {
            float totalCost = 0.0f;

            IMapLayer poiLayer;
            // Maps without a POI layer impose no POI cost or gradient.
            if (!inputs.MapGenInputs.GeneratedMap.TryGetLayer(MapLayerType.Poi, out poiLayer))
            {
                return totalCost;
            }

            foreach (var otherDecoObject in DecoGenUtils.GetObjectsInAreaDeferred(poiLayer, decoObject.Extents))
            {
                // A multiplier of 1 asks for the full summed radius, while critical checks pass a
                // smaller one.
                float itemCheckCost = GetNeighborCost(decoObject, objectMetadata, otherDecoObject, 1.0f);
                totalCost += itemCheckCost;
            }

            return totalCost;
        }

        /// <summary>
        /// The violators found so far are never consulted, so each POI still in range is counted on
        /// every call.
        /// </summary>
        protected override float GetCriticalViolationCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, IDictionary<IMapObject, float> criticalViolatorsSoFar)
        {
            float totalCost = 0.0f;

            IMapLayer poiLayer;
            if (!inputs.MapGenInputs.GeneratedMap.TryGetLayer(MapLayerType.Poi, out poiLayer))
            {
                return totalCost;
            }

            var settings = DecoGenUtils.GetSettings(inputs);
            // Shrinks the allowed distance. With a fraction of 0.3, a MinRadius of 2 and a POI
            // radius of 3, only POIs closer than 0.7 * 5 = 3.5 count.
            float desiredMultiplier = 1.0f - settings.CriticalObjectOverlapFraction;

            foreach (var poiObject in DecoGenUtils.GetObjectsInAreaDeferred(poiLayer, decoObject.Extents))
            {
                float itemCheckCost = GetNeighborCost(decoObject, objectMetadata, poiObject, desiredMultiplier);
                totalCost += itemCheckCost;
            }

            return totalCost;
        }

        private float GetNeighborCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject poiObject, float desiredDistMultiplier)
        {
            // A POI has no deco metadata, so its size comes from the radius of its extents
            // rectangle instead of MinRadius.
            float desiredDistBetweenObjects = desiredDistMultiplier * (objectMetadata.MinRadius + poiObject.CalculateRadiusOfRect());
            return DecoConstraintUtils.GetCostForProximity(decoObject, poiObject.Extents.Center, desiredDistBetweenObjects);
        }

        protected override bool TryGetGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, out HashSet<IMapObject> decoObjectsContributing, out MapCoord gradient)
        {
            // Left null, unlike the deco constraint: POIs are not deco objects and are never
            // reported as contributors.
            decoObjectsContributing = null;
            gradient = new MapCoord();
            bool hasGradient = false;

            IMapLayer poiLayer;
            if (!inputs.MapGenInputs.GeneratedMap.TryGetLayer(MapLayerType.Poi, out poiLayer))
            {
                return hasGradient;
            }

            foreach (var otherDecoObject in DecoGenUtils.GetObjectsInAreaDeferred(poiLayer, decoObject.Extents))
            {
                MapCoord otherObjectGradient;
                if (TryGetNeighborGradient(decoObject, objectMetadata, otherDecoObject, out otherObjectGradient))
                {
                    hasGradient = true;
                }
                // Summed whatever the return value, so the proximity helper must leave the result
                // at zero when it reports no gradient.
                gradient += otherObjectGradient;
            }

            return hasGradient;
        }

        private bool TryGetNeighborGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject poiObj, out MapCoord result)
        {
            // The full distance is used with no multiplier, matching what GetCost measures, so the
            // push stops where the cost reaches zero.
            float desiredDistBetweenObjects = objectMetadata.MinRadius + poiObj.CalculateRadiusOfRect();

            return DecoConstraintUtils.TryGetGradientByProximity(decoObject, poiObj.Extents.Center, desiredDistBetweenObjects, out result);
        }
    }
}
