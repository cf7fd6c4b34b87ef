/*
 * Scores and steers one deco object away from every other nearby deco object that the constraint
 * applies to, using the base class's per-object hooks. Cost, critical-violation cost and gradient
 * each walk the objects that the area query returns for this object's extents. Each pair is
 * measured against a desired separation equal to the two objects' MinRadius values added together.
 * The critical-violation path shrinks that separation by the configured overlap fraction and skips
 * neighbors already recorded as violators.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using System.Collections.Generic;

namespace ToolsShared.MapGeneration
{
    class DoesNotOverlapDecoConstraint : BasePerObjectDecoConstraint
    {
        /// <summary>
        /// Sums pairwise proximity costs over every neighbor returned for this object's extents, at
        /// the full separation (multiplier 1.0). The object itself and neighbors the constraint
        /// does not apply to each add 0.
        /// </summary>
        protected override float GetCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs)
        {
            float totalCost = 0.0f;

            foreach (var otherDecoObject in DecoGenUtils.GetObjectsInAreaDeferred(inputs.DecoLayer, decoObject.Extents))
            {
                float itemCheckCost = GetNeighborCost(decoObject, objectMetadata, otherDecoObject, GetObjectMetadata(otherDecoObject.TypeID), 1.0f);
                totalCost += itemCheckCost;
            }

            return totalCost;
        }

        /// <summary>
        /// Shared by the normal and critical cost paths, which differ only in
        /// desiredDistMultiplier. Example: MinRadius 2 and 3 with multiplier 1.0 give a desired
        /// distance of 5; with multiplier 0.75 it is 3.75. The area query can return decoObject
        /// itself, so the identity check keeps an object from being scored against its own center.
        /// </summary>
        private float GetNeighborCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject otherDecoObject, DecoObjectMetadata otherObjectMetadata, float desiredDistMultiplier)
        {
            if (decoObject == otherDecoObject)
            {
                return 0.0f;
            }

            if (!AppliesToObject(otherDecoObject, otherObjectMetadata))
            {
                return 0.0f;
            }

            float desiredDistBetweenObjects = desiredDistMultiplier * (objectMetadata.MinRadius + otherObjectMetadata.MinRadius);
            return DecoConstraintUtils.GetCostForProximity(decoObject, otherDecoObject.Extents.Center, desiredDistBetweenObjects);
        }

        protected override float GetCriticalViolationCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, IDictionary<IMapObject, float> criticalViolatorsSoFar)
        {
            float totalCost = 0.0f;
            var settings = DecoGenUtils.GetSettings(inputs);
            // An overlap fraction of 0.25 gives a multiplier of 0.75, so the critical check uses
            // three quarters of the usual separation. A fraction of 0 makes this the same
            // separation as GetCost.
            float desiredMultiplier = 1.0f - settings.CriticalObjectOverlapFraction;

            foreach (var otherDecoObject in DecoGenUtils.GetObjectsInAreaDeferred(inputs.DecoLayer, decoObject.Extents))
            {
                if (criticalViolatorsSoFar.ContainsKey(otherDecoObject))
                {
                    // Already contributes from another iteration -- skip.
                    continue;
                }

                float itemCheckCost = GetNeighborCost(decoObject, objectMetadata, otherDecoObject, GetObjectMetadata(otherDecoObject.TypeID), desiredMultiplier);
                totalCost += itemCheckCost;
            }

            return totalCost;
        }

        /// <summary>
        /// Adds the proximity gradients of all neighbors into one vector and records which
        /// neighbors produced one. Returns true if at least one did, so callers can tell a zero sum
        /// from no contribution at all.
        /// </summary>
        protected override bool TryGetGradient(
            IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, 
            out HashSet<IMapObject> decoObjectsContributing, out MapCoord gradient)
        {
            decoObjectsContributing = new HashSet<IMapObject>();
            gradient = new MapCoord();
            bool hasGradient = false;

            foreach (var otherDecoObject in DecoGenUtils.GetObjectsInAreaDeferred(inputs.DecoLayer, decoObject.Extents))
            {
                MapCoord otherObjectGradient;
                if (TryGetNeighborGradient(decoObject, objectMetadata, otherDecoObject, GetObjectMetadata(otherDecoObject.TypeID), out otherObjectGradient))
                {
                    hasGradient = true;
                    decoObjectsContributing.Add(otherDecoObject);
                }
                // Added whether or not the neighbor contributed. For the self and not-applicable
                // cases TryGetNeighborGradient sets it to default(MapCoord), so those add nothing.
                gradient += otherObjectGradient;
            }

            return hasGradient;
        }

        private bool TryGetNeighborGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject otherDecoObject, DecoObjectMetadata otherObjectMetadata, out MapCoord result)
        {
            if (decoObject == otherDecoObject)
            {
                result = default(MapCoord);
                return false;
            }

            if (!AppliesToObject(otherDecoObject, otherObjectMetadata))
            {
                result = default(MapCoord);
                return false;
            }

            // Unlike the cost paths, the gradient always uses the full sum of radii, with no
            // multiplier.
            float desiredDistBetweenObjects = objectMetadata.MinRadius + otherObjectMetadata.MinRadius;

            return DecoConstraintUtils.TryGetGradientByProximity(decoObject, otherDecoObject.Extents.Center, desiredDistBetweenObjects, out result);
        }
    }
}
