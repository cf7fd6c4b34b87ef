/*
 * Supplies a density multiplier for each tile by reading the tile's terrain type and looking up
 * that type's density in the current deco type's metadata.
 */
using System;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class TerrainTypeDensityModifier : IDensityModifier
    {
        public void Init(DecoGenerationInputs inputs)
        {
            // no op
        }

        public float ComputeDensityMultiplierAt(DecoGenerationInputs inputs, MapCoord tileCoord)
        {
            ITerrain terrainData = inputs.MapGenInputs.GeneratedMap.GetLayer(MapLayerType.Terrain) as ITerrain;
            // Throws instead of returning a default when the map has no terrain layer, so
            // generation stops rather than using an unknown density.
            if (terrainData == null)
            {
                throw new Exception("Error: Could not get terrain data.");
            }
            DecoTypeMetadata metadata = DecoGenUtils.GetTypeMetadata(inputs);
            TerrainType terrain = terrainData.GetTerrain(tileCoord);
            return metadata.GetDensity(terrain);
        }
    }
}
