/*
 * Zeroes deco density on tiles that are too close to objects already placed in the deco layer.
 */
using GameShared.MapGeneration;
using GameShared.Map;
using GameShared;

namespace ToolsShared.MapGeneration
{
    public class NotOnDecoDensityModifier : NotOnObjectsInLayerDensityModifier
    {
        protected override IMapLayer GetLayer(DecoGenerationInputs inputs)
        {
            return inputs.DecoLayer;
        }

        protected override bool IsOverlapping(DecoGenerationInputs inputs, MapCoord location, float radius, IMapObject otherObject)
        {
            DecoObjectMetadata objectMetadata = DecoGenUtils.GetObjectMetadata(otherObject.TypeID);
            float otherRadius = objectMetadata.MinRadius;
            // Overlap means the center distance is below the new radius plus the other object's
            // MinRadius. For example, radius 1 and MinRadius 2 require at least 3 apart, and the
            // check compares the squared distance against 9.
            float desiredDistSquared = (radius + otherRadius) * (radius + otherRadius);
            if (location.GetDistSquared(otherObject.Extents.Center) < desiredDistSquared)
            {
                return true;
            }

            return false;
        }
    }
}
