/*
 * Builds a per-tile multiplier grid over a rectangle for dynamic population, where each cell
 * starts at 1 and each terrain tile flagged as a ledge is set to 0, so multiplying it into level
 * or density arrays blocks spawning on ledges. Array creation, filling and ledge marking run as a
 * promise chain on the inputs' scheduler.
 */
using GameShared;
using GameShared.Map;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Eliminates all possibility of asset spawning on ledges for dynamic map population.
    /// </summary>
    public class NotOnLedgesPostprocModifier : IPostProcessValueModifier
    {
        private const float NON_LEDGE_MODIFIER = 1.0f;
        private const float LEDGE_MODIFIER = 0.0f;

        #region IPostProcessValueModifier

        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            // The fill with 1 must finish before ledge marking, or the ledge zeros would be
            // overwritten.
            return Deferred
                .Start(inputs.Scheduler, () => DynamicPopulationUtils.CreateArrayWithExtents<float>(rect))
                .Then(inputs.Scheduler, results => DynamicPopulationUtils.FillWithValue(results, NON_LEDGE_MODIFIER))
                .ThenWaitFor(inputs.Scheduler, results => GetLedgeModifiers(results, rect, inputs));
        }

        private IPromise<float[,]> GetLedgeModifiers(float[,] results, MapRect rect, PostProcessorInputs inputs)
        {
            IMapLayer terrainLayer = inputs.Map.GetLayer(MapLayerType.Terrain);
            // Gathers terrain tiles in the rectangle, then marks ledges once they arrive.
            return terrainLayer.GetObjectsInAreaDeferred(rect, new List<IMapObject>()).Then(inputs.Scheduler, terrainTiles =>
            {
                foreach (IMapObject terrainTile in terrainTiles)
                {

                    if (TerrainTileMetadataTable.IsTileALedge(terrainTile))
                    {
                        results[(int)terrainTile.Extents.X, (int)terrainTile.Extents.Y] = LEDGE_MODIFIER;
                    }

                }
                return results;
            });
        }

        #endregion
    }
}
