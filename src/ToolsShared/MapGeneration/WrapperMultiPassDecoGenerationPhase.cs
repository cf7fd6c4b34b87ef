/*
 * Adapts an inner phase object to the multi-pass base. Each pass, the done test and cleanup are
 * forwarded to the inner phase, which receives this wrapper as its parent at construction.
 */
using GameShared.MapGeneration;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public abstract class WrapperMultiPassDecoGenerationPhase : MultiPassDecoGenerationPhase
    {
        private IInnerMultiPassDecoGenerationPhase m_innerPhase;

        public WrapperMultiPassDecoGenerationPhase(IInnerMultiPassDecoGenerationPhase innerPhase)
        {
            m_innerPhase = innerPhase;
            // The inner phase is linked to this wrapper before any pass can run.
            m_innerPhase.SetParent(this);
        }

        protected override void RunPass(DecoGenerationInputs inputs)
        {
            m_innerPhase.Run(inputs);
        }

        protected override bool IsDone(DecoGenerationInputs inputs)
        {
            return m_innerPhase.IsDone(inputs);
        }

        protected override void CleanUp(DecoGenerationInputs inputs)
        {
            m_innerPhase.CleanUp(inputs);
        }
    }
}
