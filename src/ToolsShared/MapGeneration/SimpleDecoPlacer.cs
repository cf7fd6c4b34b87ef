/*
 * Picks deco positions by visiting each whole-unit coordinate in the area and keeping it with
 * probability equal to its desired density, then offsetting it by a random fraction within that
 * unit.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class SimpleDecoPlacer : IDecoPlacer
    {
        public IEnumerable<MapCoord> FindPlacesInArea(DecoGenerationInputs inputs)
        {
            var coordsSelected = new HashSet<MapCoord>();
            // The terrain layer is fetched only so the method fails early when it is missing; the
            // loop does not read it.
            ITerrain terrainData = inputs.MapGenInputs.GeneratedMap.GetLayer(MapLayerType.Terrain) as ITerrain;
            if (terrainData == null)
            {
                throw new Exception("Error: Could not get terrain data.");
            }

            IEnumerable<IDensityModifier> allDensityModifiers = DecoGenUtils.GetDensityModifiers(inputs);

            DecoTypeMetadata metadata = DecoGenUtils.GetTypeMetadata(inputs);

            MapCoord regionCoord = new MapCoord();
            for (float y = inputs.Extents.Min.y; y < inputs.Extents.Max.y; y++)
            {
                regionCoord.y = y;
                for (float x = inputs.Extents.Min.x; x < inputs.Extents.Max.x; x++)
                {
                    regionCoord.x = x;

                    float desiredDensityAt = DecoGenUtils.ComputeDesiredDensityAt(inputs, regionCoord, allDensityModifiers);
                    // Density acts as a per-cell probability: 0.25 keeps about one coordinate in
                    // four, 1 or more keeps every one, and 0 or less keeps none, since NextDouble
                    // returns values in [0, 1).
                    if (inputs.RandomGenerator.NextDouble() < desiredDensityAt)
                    {
                        MapCoord withinTileUnits = new MapCoord((float)inputs.RandomGenerator.NextDouble(), (float)inputs.RandomGenerator.NextDouble());
                        // The offset lies in [0, 1) on each axis, so the position stays inside the
                        // unit cell that starts at regionCoord.
                        coordsSelected.Add(regionCoord + withinTileUnits);
                    }
                }
            }
            return coordsSelected;
        }
    }
}
