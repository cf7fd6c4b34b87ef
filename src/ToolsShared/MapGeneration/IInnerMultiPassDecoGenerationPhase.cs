/*
 * Decoration phase attached to a MultiPassDecoGenerationPhase through SetParent, adding a done
 * check and cleanup.
 */
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public interface IInnerMultiPassDecoGenerationPhase : IDecoGenerationPhase
    {
        bool IsDone(DecoGenerationInputs inputs);

        void SetParent(MultiPassDecoGenerationPhase parent);

        void CleanUp(DecoGenerationInputs inputs);
    }
}
