using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Interface to generate a specific map layer
    /// </summary>
    public interface IMapLayerGenerator
    {
        /// <summary>
        /// Each implementation produces one layer type, reported by GetMapLayerType.
        /// </summary>
        IGeneratedMapLayer GenerateLayer(IMapGenerationInputs i_inputs);
        MapLayerType GetMapLayerType();
    }
}
