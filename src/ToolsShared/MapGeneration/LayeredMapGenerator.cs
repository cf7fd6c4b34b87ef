/*
 * Builds a map by running a list of layer generators in order and storing each result in a
 * LayeredGeneratedMap under that generator's layer type. InitMapWithPreloadedLayers must be called
 * first, because it creates the map that GenerateMap fills.
 */
using System.Collections.Generic;
using System.Diagnostics;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class LayeredMapGenerator : IMapGenerator
    {
        private IList<IMapLayerGenerator> _layerGenerators;
        private LayeredGeneratedMap m_generatedMap;

        public LayeredMapGenerator(IList<IMapLayerGenerator> i_generators)
        {
            _layerGenerators = i_generators;
        }

        public IGeneratedMap GenerateMap(IMapGenerationInputs i_inputs)
        {
            Stopwatch timer = Stopwatch.StartNew();

            // The map is placed on the inputs before any generator runs, so each generator can
            // read the layers produced earlier in the list.
            i_inputs.GeneratedMap = m_generatedMap;
            for (int i = 0; i < _layerGenerators.Count; i++)
            {
                IGeneratedMapLayer generatedLayer = _layerGenerators[i].GenerateLayer(i_inputs);
                // A later generator with the same layer type replaces the earlier generator's
                // layer, and a generated layer likewise replaces a preloaded one of the same type.
                m_generatedMap.SetLayer(_layerGenerators[i].GetMapLayerType(), generatedLayer);
            }

            timer.Stop();
            long elapsedMs = timer.ElapsedMilliseconds;
            i_inputs.LogInfo($"Finished Map Generation. Total Time: {elapsedMs/1000f:F3} seconds.");

            return m_generatedMap;
        }

        public IGeneratedMap InitMapWithPreloadedLayers(Dictionary<MapLayerType, IGeneratedMapLayer> preloadedLayers)
        {
            m_generatedMap = new LayeredGeneratedMap();
            foreach (MapLayerType layerType in preloadedLayers.Keys)
            {
                IGeneratedMapLayer layer = preloadedLayers[layerType];
                m_generatedMap.SetLayer(layerType, layer);
            }
            return m_generatedMap;
        }
    }
}
