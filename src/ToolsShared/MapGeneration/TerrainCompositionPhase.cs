/*
 * Fills the starting terrain state. Each map tile either takes a fixed override value from the
 * input terrain tiles or a clamped multi-octave noise value. The noise kind (simplex or Perlin)
 * and its shape come from the layer settings, and the noise is rebuilt and reseeded from the
 * inputs on every run.
 */
using System;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    internal class TerrainCompositionPhase : ITerrainGenerationPhase
    {
        /// <summary>
        /// Terrain values written by this phase are clamped to the range 0 to 3.999.
        /// </summary>
        private const float MAX_TERRAIN_HEIGHT = 3.999f;
        private INoise _noise;

        public TerrainCompositionPhase()
        {
            
        }

        public void RunPhase(IMapGenerationInputs inputs, ITerrainGenerationState state)
        {
            ITerrainLayerMapGenSettings settings = GetSettings(inputs);
            if (settings.UseSimplexNoise)
            {
                _noise = MakeNoiseFunc<SimplexNoise>(settings);
            }
            else
            {
                _noise = MakeNoiseFunc<PerlinNoise>(settings);
            }

            _noise.SetSeed(inputs.Seed);

            int width = inputs.GetWidth();
            int height = inputs.GetHeight();

            MapCoord coord = new MapCoord(0f, 0f);
            // The multiplier stretches the sampled range; the shift below recenters it on the
            // normal range.
            float terrainMaxHeight = MAX_TERRAIN_HEIGHT*settings.TerrainEdgeTypesMultiplier;
            for (int y = 0; y < height; ++y)
            {
                coord.y = y;
                for (int x = 0; x < width; ++x)
                {
                    coord.x = x;
                    SerializableTerrainTile tile;
                    if (MapGenerationUtils.TryGetTerrainTile(inputs, coord, out tile) && tile.IsOverride)
                    {
                        int expectedHeightOffset = MapGenerationUtils.GetBiomeTerrainHeightOffset(inputs.GetBiomeMap(), coord);
                        // Overrides are stored with the biome's height offset removed: type value
                        // 5 in a biome with offset 2 is stored as 3.
                        float heightWithoutOffset = ((int)tile.Type) - expectedHeightOffset;
                        state.SetOverride(coord, heightWithoutOffset);
                    }
                    else
                    {
                        // Subtracts half the extra span, then clamps to 0..3.999. Example:
                        // multiplier 1.5 gives a max of 5.9985 and a shift of 0.99975, so a noise
                        // value of 4 becomes 3.00025, and any value above 4.99875 clamps to 3.999.
                        float noiseTerrainType = Math.Max(Math.Min(_noise.GetNoise(coord, terrainMaxHeight) - (terrainMaxHeight-MAX_TERRAIN_HEIGHT)/2, MAX_TERRAIN_HEIGHT), 0f);
                        state.SetTerrain(coord, noiseTerrainType);
                    }
                }
            }
        }

        private INoise MakeNoiseFunc<T>(ITerrainLayerMapGenSettings settings) where T : IPeriodicNoise, new()
        {
            // A larger average radius gives a lower base frequency. For a radius of 5, baseFrequency = 1
            // / (5 * 3.999), which is about 0.05.
            float baseFrequency = 1f / (settings.AverageTerrainTypeRadius * MAX_TERRAIN_HEIGHT);
            return new MultiOctaveNoise<T>(settings.NumNoiseOctaves, baseFrequency, settings.NoiseLacunarity, settings.NoisePersistence);
        }

        private ITerrainLayerMapGenSettings GetSettings(IMapGenerationInputs inputs)
        {
            return inputs.Settings.GetLayerSettings<ITerrainLayerMapGenSettings>();
        }
    }
}
