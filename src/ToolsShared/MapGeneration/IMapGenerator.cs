using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Top-level interface to the map generation system
    /// </summary>
    public interface IMapGenerator
    {
        /// <summary>
        /// Builds a map from layers already loaded rather than generated.
        /// </summary>
        IGeneratedMap InitMapWithPreloadedLayers(Dictionary<MapLayerType, IGeneratedMapLayer> preloadedLayers);
        IGeneratedMap GenerateMap(IMapGenerationInputs i_inputs);
    }
}
