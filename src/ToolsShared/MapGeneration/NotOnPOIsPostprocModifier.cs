/*
 * Produces a multiplier grid for a rectangle. Every cell is 1 except cells covered by POIs, which
 * become 0. When the map has no POI layer, the all-ones grid is returned unchanged.
 */
namespace ToolsShared.MapGeneration
{
    using System;
    using GameShared;
    using GameShared.Map;
    using Turbine.Threading.Deferrable;

    public class NotOnPOIsPostprocModifier : IPostProcessValueModifier
    {
        private MapLayerType LayerType { get { return MapLayerType.Poi; } }

        public Turbine.Threading.Deferrable.IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            IMapLayer layer;

            var result = Turbine.Threading.Deferrable.Deferred.Start(inputs.Scheduler, () => DynamicPopulationUtils.CreateArrayWithExtents<float>(rect))
                .Then(inputs.Scheduler, (results) => results.FillWithValue(1.0f));

            if (!inputs.Map.TryGetLayer(LayerType, out layer))
            {
                return result;
            }

            // The filled array is passed on only after the POI query over the same rectangle
            // finishes.
            return result.ThenWaitFor(inputs.Scheduler, (filledArray) =>
                layer.GetObjectsInAreaDeferred(rect).Then(inputs.Scheduler, (objects) => GetModifiersFromObjects(rect, objects, filledArray)));
        }

        private float[,] GetModifiersFromObjects(MapRect rect, System.Collections.Generic.IEnumerable<IMapObject> objects, float[,] results)
        {
            foreach (var obj in objects)
            {
                var poiExtents = obj.Extents;
                // Each POI's bounds are clipped to the rectangle in local cells: the start is
                // truncated, and the end is rounded up and exclusive. For rect (10,10)-(20,20) and
                // a POI at (8,12)-(11.5,14), columns 0 to 1 and rows 2 to 3 are zeroed.
                var startCol = Math.Max(0, (int)(poiExtents.Min.x - rect.Min.x));
                var startRow = Math.Max(0, (int)(poiExtents.Min.y - rect.Min.y));
                var endCol = (int)Math.Ceiling(Math.Min(rect.Max.x, poiExtents.Max.x) - rect.Min.x);
                var endRow = (int)Math.Ceiling(Math.Min(rect.Max.y, poiExtents.Max.y) - rect.Min.y);
                for (var row = startRow; row < endRow; ++row)
                {
                    for (var col = startCol; col < endCol; ++col)
                    {
                        results[col, row] = 0;
                    }
                }
            }
            return results;
        }
    }
}
