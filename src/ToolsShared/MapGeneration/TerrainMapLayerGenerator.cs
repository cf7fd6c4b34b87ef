/*
 * Builds the terrain map layer. It creates a dense state sized from the biome map's max
 * coordinates and runs the composition and optimization phases on that state in order. It then
 * wraps the state in a GeneratedTerrainLayer with the given serializers and runs the decoration
 * pass to assign display tiles. The elapsed time of each phase, of post-processing and of the
 * whole run is logged.
 */
using System.Collections.Generic;
using System.Diagnostics;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Logging;

namespace ToolsShared.MapGeneration
{
    public class TerrainMapLayerGenerator : IMapLayerGenerator
    {
        private IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> m_serializer;
        private IStaticDataWriter<MapLayerMetadata> m_metadataSerializer;

        /// <summary>
        /// Run in list order: composition comes first and writes every tile of the shared state.
        /// </summary>
        private IList<ITerrainGenerationPhase> m_phases = new List<ITerrainGenerationPhase>()
        {
            new TerrainCompositionPhase(),
            new TerrainOptimizationPhase(),
        };

        /// <summary>
        /// Rebuilt on each post-process call because it needs the current inputs.
        /// </summary>
        private TerrainDecorationPhase decorationPhase = null;

        public TerrainMapLayerGenerator(IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> serializer, IStaticDataWriter<MapLayerMetadata> metadataSerializer)
        {
            m_serializer = serializer;
            m_metadataSerializer = metadataSerializer;
        }

        public MapLayerType GetMapLayerType()
        {
            return MapLayerType.Terrain;
        }

        public IGeneratedMapLayer GenerateLayer(IMapGenerationInputs inputs)
        {
            inputs.LogInfo("Generating terrain...");
            IBiomeMap biomeMap = inputs.GetBiomeMap();
            // All phases read and write this one state object.
            ITerrainGenerationState state = new DenseTerrainGenerationState(biomeMap.GetMaxCoords());
            Stopwatch totalSw = Stopwatch.StartNew();
            for (int p=0; p < m_phases.Count; ++p)
            {
                Stopwatch phaseSw = Stopwatch.StartNew();
                m_phases[p].RunPhase(inputs, state);
                phaseSw.Stop();
                long timeMs = phaseSw.ElapsedMilliseconds;
                // Phases are logged by index, not name; dividing milliseconds by 1000 gives
                // seconds, so 1234 ms shows as 1.234.
                inputs.LogInfo(string.Format("Phase {0} finished. Took {1:F3} seconds.", p, timeMs/1000.0f));
            }
            GeneratedTerrainLayer result = new GeneratedTerrainLayer(inputs, state, m_serializer, m_metadataSerializer);
            // Decoration runs only after every phase has finished and the layer exists.
            result = PostprocessResult(inputs, result);
            totalSw.Stop();
            long totalTimeMs = totalSw.ElapsedMilliseconds;
            inputs.LogInfo(string.Format("Finished Terrain Generation in {0:F3} seconds.", totalTimeMs/1000.0f));
            return result;
        }

        private GeneratedTerrainLayer PostprocessResult(IMapGenerationInputs inputs, GeneratedTerrainLayer result)
        {
            inputs.LogInfo("Post-processing terrain...");
            Stopwatch sw = Stopwatch.StartNew();
            decorationPhase = new TerrainDecorationPhase(inputs);
            decorationPhase.RunPhase(result);
            sw.Stop();
            long timeMs = sw.ElapsedMilliseconds;
            inputs.LogInfo(string.Format("Post-processing complete! Took {0:F3} seconds.", timeMs/1000.0f));
            return result;
        }
    }
}
