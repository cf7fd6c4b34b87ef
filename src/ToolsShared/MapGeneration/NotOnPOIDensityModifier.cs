/*
 * Zeroes deco density inside the search square around any object in the generated POI layer. When
 * the map has no POI layer, GetLayer returns null and the base class returns 1 everywhere.
 */
using GameShared;
using GameShared.MapGeneration;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public class NotOnPOIDensityModifier : NotOnObjectsInLayerDensityModifier
    {
        protected override IMapLayer GetLayer(DecoGenerationInputs inputs)
        {
            IMapLayer generatedLayer;
            if (!inputs.MapGenInputs.GeneratedMap.TryGetLayer(MapLayerType.Poi, out generatedLayer))
            {
                return null;
            }

            return generatedLayer;
        }

        protected override bool IsOverlapping(DecoGenerationInputs inputs, MapCoord location, float radius, IMapObject otherObject)
        {
            // Every object returned by the area query counts as overlapping, so the square-shaped
            // search area itself is the exclusion zone.
            return true;
        }
    }
}
