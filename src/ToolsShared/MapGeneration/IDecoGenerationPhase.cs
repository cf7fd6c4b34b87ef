/*
 * A decoration generation step that runs against the given inputs.
 */
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public interface IDecoGenerationPhase
    {
        void Run(DecoGenerationInputs inputs);
    }
}
