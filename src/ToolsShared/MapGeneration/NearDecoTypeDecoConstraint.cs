/*
 * Scores and steers a deco object by its distance to the nearest object of configured deco types,
 * using settings looked up by this constraint's DataID. Cost and gradient both find the closest
 * matching object within a search radius. They measure against a threshold made of the two
 * MinRadius values plus the desired distance, then scale the result by the strength multiplier.
 * When no matching object is within range there is neither cost nor gradient, and this constraint
 * never reports critical violations.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using System.Collections.Generic;

namespace ToolsShared.MapGeneration
{
    class NearDecoTypeDecoConstraint : BasePerObjectDecoConstraint
    {
        /// <summary>
        /// Key into NearDecoConstraintSettingsTable, and also the value returned by ConstraintID.
        /// </summary>
        private DataID m_id;

        public override DataID ConstraintID
        {
            get { return m_id; }
        }

        public NearDecoTypeDecoConstraint(DataID id)
        {
            m_id = id;
        }

        /// <summary>
        /// Looked up again on every call, so each getter below reads the table afresh.
        /// </summary>
        private NearDecoConstraintSettings GetSettings()
        {
            NearDecoConstraintSettingsTable constraintSettings = StaticDataProvider.Get<NearDecoConstraintSettingsTable>();
            return constraintSettings.Get(m_id);
        }

        /// <summary>
        /// The search radius is (DesiredDistance + own MinRadius) * SearchRadiusMultiplier; e.g. 4,
        /// 1 and 2 give a radius of 10. Returns null when nothing of the configured types is found
        /// within it.
        /// </summary>
        private IMapObject GetClosestRelevantObjectInArea(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs)
        {
            var objectFinder = new NearestDecoObjectOfTypeFinder(GetObjectTypes());
            float searchRadius = (GetDesiredDistance() + objectMetadata.MinRadius) * GetSearchRadiusMultiplier();
            return objectFinder.GetClosestRelevantObjectInArea(inputs, decoObject.Extents.Center, searchRadius);
        }

        protected override float GetCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs)
        {
            var closestObject = GetClosestRelevantObjectInArea(decoObject, objectMetadata, inputs);
            if (closestObject == null)
            {
                return 0.0f; // No cost if we don't have any object to check against
            }
            
            // Only the single closest matching object is scored, not every match in range.
            float cost = GetCostForOtherObject(decoObject, objectMetadata, closestObject, GetObjectMetadata(closestObject.TypeID), GetDesiredDistance());
            return GetStrengthMultiplier() * cost;
        }


        private float GetCostForOtherObject(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject otherDecoObject, 
            DecoObjectMetadata otherObjectMetadata, float desiredDistBetweenObjects)
        {
            // The threshold also depends on the found object's radius; e.g. MinRadius 1 and 2 with
            // DesiredDistance 4 give a threshold of 7.
            float desiredDist = objectMetadata.MinRadius + otherObjectMetadata.MinRadius + desiredDistBetweenObjects;
            return DecoConstraintUtils.GetCostByDistanceOverThreshold(decoObject, otherDecoObject.Extents.Center, desiredDist);
        }

        protected override float GetCriticalViolationCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, 
            DecoGenerationInputs inputs, IDictionary<IMapObject, float> criticalViolatorsSoFar)
        {
            // Always 0, so this constraint adds nothing to the critical-violator map and never
            // causes deletions.
            return 0.0f;
        }

        protected override bool TryGetGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, out HashSet<IMapObject> decoObjectsContributing, out MapCoord gradient)
        {
            // Both out values are assigned before any early return.
            decoObjectsContributing = new HashSet<IMapObject>();
            gradient = new MapCoord();

            var closestObject = GetClosestRelevantObjectInArea(decoObject, objectMetadata, inputs);
            if (closestObject == null)
            {
                return false; // No gradient if we don't have any object to check against
            }

            if (!TryGetGradientForOtherObject(decoObject, objectMetadata, closestObject, GetObjectMetadata(closestObject.TypeID), GetDesiredDistance(), out gradient))
            {
                return false;
            }

            // Only the closest object is reported as contributing.
            decoObjectsContributing.Add(closestObject);

            var settings = DecoGenUtils.GetSettings(inputs);
            float strengthMultiplier = GetStrengthMultiplier();
            // Scaled component-wise, so a positive multiplier keeps the direction and multiplies
            // the length by StrengthMultiplier.
            gradient = new MapCoord(gradient.x * strengthMultiplier, gradient.y * strengthMultiplier);
            return true;
        }

        private bool TryGetGradientForOtherObject(IMapObject decoObject, DecoObjectMetadata objectMetadata, IMapObject otherDecoObject, 
            DecoObjectMetadata otherObjectMetadata, float desiredDistBetweenObjects, out MapCoord gradient)
        {
            float desiredDist = objectMetadata.MinRadius + otherObjectMetadata.MinRadius + desiredDistBetweenObjects;
            return DecoConstraintUtils.TryGetGradientByDistanceOverThreshold(decoObject, otherDecoObject.Extents.Center, desiredDist, out gradient);
        }

        private HashSet<DataID> GetObjectTypes()
        {
            var settings = GetSettings();
            return settings.DecoTypes;
        }

        private float GetStrengthMultiplier()
        {
            var settings = GetSettings();
            return settings.StrengthMultiplier;
        }

        private float GetDesiredDistance()
        {
            var settings = GetSettings();
            return settings.DesiredDistance;
        }

        private float GetSearchRadiusMultiplier()
        {
            var settings = GetSettings();
            return settings.SearchRadiusMultiplier;
        }
    }
}
