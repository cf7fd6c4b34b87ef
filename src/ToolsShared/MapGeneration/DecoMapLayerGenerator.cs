/*
 * Generates the decoration layer of a map by running ordered phases over one shared
 * DecoGenerationInputs. GenerateLayer connects a serializer, a per-file R*-tree writer and a
 * GeneratedDecoLayer, fills in the shared inputs, and then runs each phase in list order, logging
 * the time each one takes. The phase list is rebuilt from the deco layer settings on every
 * GenerateLayer call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class DecoMapLayerGenerator : IMapLayerGenerator
    {
        private IFileOutputLocator m_treeLocator;
        private IStaticDataWriter<MapLayerMetadata> m_metadataSerializer;
        private string m_rootFilename;
        private IList<IDecoGenerationPhase> m_phases;

        public DecoMapLayerGenerator(IFileOutputLocator treeLocator, string rootFilename, IStaticDataWriter<MapLayerMetadata> metadataSerializer)
        {
            m_treeLocator = treeLocator;
            m_rootFilename = rootFilename;
            m_metadataSerializer = metadataSerializer;
        }

        public MapLayerType GetMapLayerType()
        {
            return MapLayerType.Deco;
        }

        public IGeneratedMapLayer GenerateLayer(IMapGenerationInputs inputs)
        {
            inputs.LogInfo("Generating decorations...");

            Stopwatch gen_timer = Stopwatch.StartNew();

            // genInputs is created empty and passed to the serializer before its fields are set.
            // The serializer reads genInputs.DecoLayer only when it is used, so assigning
            // DecoLayer further down is enough.
            DecoGenerationInputs genInputs = new DecoGenerationInputs();
            DecoTreeBinarySerializer genSerializer = new GeneratedDecoTreeBinarySerializer(genInputs);
            PerFileHierarchicalRStarTreeWriter<IMapObject> fileWriter = new PerFileHierarchicalRStarTreeWriter<IMapObject>(m_treeLocator, m_rootFilename, genSerializer);

            GeneratedDecoLayer decoLayer = new GeneratedDecoLayer(inputs, fileWriter, m_metadataSerializer);

            genInputs.MapGenInputs = inputs;
            genInputs.Extents = inputs.GeneratedMap.Extents;
            genInputs.DecoLayer = decoLayer;
            // Seeds a separate Random from one draw of the map-wide generator. Deco generation
            // gets its own sequence, which is repeatable whenever the map-wide generator is.
            genInputs.RandomGenerator = new Random(inputs.RandomGenerator.Next());

            // Must run after MapGenInputs is assigned, because GetSettings reads
            // inputs.MapGenInputs.Settings.
            InitPhases(genInputs);
            RunAllPhases(genInputs);

            gen_timer.Stop();
            long timeEllapsed = gen_timer.ElapsedMilliseconds;
            inputs.LogInfo($"Finished Decoration Generation in {timeEllapsed/1000f:F3} seconds.");
            
            return decoLayer;
        }

        private void InitPhases(DecoGenerationInputs inputs)
        {
            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);

            m_phases = new List<IDecoGenerationPhase>();

            // Phase 1: Generate new objects via composition
            m_phases.Add(new DecoCompositionPhase(settings.CompositionAreaSize));

            // Phase 2: Optimize usage of objects through gradient descent
            m_phases.Add(new DecoOptimizationPhase(settings.GradientUpdater));
        }

        private void RunAllPhases(DecoGenerationInputs inputs)
        {
            foreach (IDecoGenerationPhase phase in m_phases)
            {
                RunPhase(phase, inputs);
            }
        }

        /// <summary>
        /// Times one phase and logs its class name before and after. Elapsed milliseconds are
        /// divided by 1000 and shown with three decimals, so 12345 ms prints as 12.345 seconds.
        /// </summary>
        private void RunPhase(IDecoGenerationPhase phase, DecoGenerationInputs inputs)
        {
            inputs.MapGenInputs.LogInfo($"Beginning {phase.GetType().Name}...");

            Stopwatch timer = Stopwatch.StartNew();
            phase.Run(inputs);
            timer.Stop();

            long elapsedMilliseconds = timer.ElapsedMilliseconds;
            inputs.MapGenInputs.LogInfo($"{phase.GetType().Name} finished. Took {elapsedMilliseconds/1000f:F3} seconds.");
        }

    }
}
