/*
 * One terrain generation step that reads the inputs and updates shared state.
 */
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    internal interface ITerrainGenerationPhase
    {
        void RunPhase(IMapGenerationInputs i_inputs, ITerrainGenerationState io_state);
    }
}
