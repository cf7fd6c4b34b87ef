/*
 * Scales deco density at a tile by its distance to the nearest deco object whose type is in a
 * configured set, with all tuning read from a static settings table keyed by this modifier's ID.
 * Init builds the nearest-object finder and caches the largest radius among those types, so it
 * must run before any density query. Each query searches an area sized from that radius plus the
 * desired distance and the falloff, then turns the distance into a multiplier between the
 * configured minimum and maximum.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class DecoTypeNearbyDensityModifier : IDensityModifier
    {
        private DataID m_id;
        private NearestDecoObjectOfTypeFinder m_closestObjectFinder;
        private float m_maxRadius; // only used during placement

        public DecoTypeNearbyDensityModifier(DataID modifierID)
        {
            m_id = modifierID;
        }

        public void Init(DecoGenerationInputs inputs)
        {
            m_closestObjectFinder = new NearestDecoObjectOfTypeFinder(GetObjectTypes());
            m_maxRadius = DecoGenUtils.GetMaxRadiusOfObjectTypes(m_closestObjectFinder.DecoTypes);
        }

        public float ComputeDensityMultiplierAt(DecoGenerationInputs inputs, MapCoord tileCoord)
        {
            IMapObject closestObject = GetClosestRelevantObjectInArea(inputs, tileCoord);
            // When no matching object is in the search area, the tile gets the minimum multiplier,
            // the same result as a tile inside an object's MinRadius.
            if (closestObject == null) { return GetMinMultiplier(inputs); }

            return GetDensityMultiplierForObject(inputs, tileCoord, closestObject, DecoGenUtils.GetObjectMetadata(closestObject.TypeID), GetDesiredDistanceApart(inputs));
        }

        private float GetDensityMultiplierForObject(DecoGenerationInputs inputs, MapCoord centerCoord, IMapObject nearbyObject, DecoObjectMetadata objectMetadata, float desiredDistance)
        {
            // Distance is measured to the center of the object's extents, and is kept squared so
            // tiles inside the core radius are rejected without a square root.
            float distSquared = centerCoord.GetDistSquared(nearbyObject.Extents.Center);
            if (distSquared < objectMetadata.MinRadius * objectMetadata.MinRadius)
            {
                return GetMinMultiplier(inputs);
            }

            float dist = (float)Math.Sqrt(distSquared);
            float remainingGap = (objectMetadata.MinRadius + desiredDistance - dist);
            // The ratio grows as the tile nears MinRadius plus the desired distance. For example,
            // MinRadius 2, desired distance 3, tile at distance 4 and falloff 4 give a gap of 1
            // and a ratio of 4/1 = 4, which is then passed to Lerp.
            float multiplier = GetFalloffDistance(inputs) / (remainingGap * remainingGap);
            return MapGenerationUtils.Lerp(GetMinMultiplier(inputs), GetMaxMultiplier(inputs), multiplier);
        }

        private IMapObject GetClosestRelevantObjectInArea(DecoGenerationInputs inputs, MapCoord centerCoord)
        {
            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);
            // The search area covers the largest radius of the tracked types plus the desired
            // spacing and the falloff. For example, radius 2, desired distance 3 and falloff 4
            // give 9.
            float querySize = m_maxRadius + GetDesiredDistanceApart(inputs) + GetFalloffDistance(inputs);
            return m_closestObjectFinder.GetClosestRelevantObjectInArea(inputs, centerCoord, querySize);
        }

        /// <summary>
        /// Throws when this modifier's ID has no row in the table. Every getter below calls this,
        /// so each density query reads the table several times.
        /// </summary>
        private NearDecoTypeDensityModifierSettings GetSettings()
        {
            var tbl = StaticDataProvider.Get<NearDecoTypeDensityModifiersTable>();
            NearDecoTypeDensityModifierSettings settings;
            if (!tbl.TryGet(m_id, out settings))
            {
                throw new Exception("Error: settings not found for NearDecoType modifier " + m_id.Name);
            }
            return settings;
        }

        private float GetDesiredDistanceApart(DecoGenerationInputs inputs)
        {
            var settings = GetSettings();
            return settings.DesiredDistance;
        }

        private float GetMinMultiplier(DecoGenerationInputs inputs)
        {
            var settings = GetSettings();
            return settings.MinDensityMultiplier;
        }

        private float GetMaxMultiplier(DecoGenerationInputs inputs)
        {
            var settings = GetSettings();
            return settings.MaxDensityMultiplier;
        }

        private float GetFalloffDistance(DecoGenerationInputs inputs)
        {
            var settings = GetSettings();
            return settings.FalloffDistance;
        }

        private HashSet<DataID> GetObjectTypes()
        {
            var settings = GetSettings();
            return settings.DecoTypes;
        }
    }
}
