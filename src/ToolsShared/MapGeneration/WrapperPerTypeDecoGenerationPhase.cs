/*
 * Runs any phase per deco type by calling the wrapped phase's Run once for each type, with
 * inputs.DecoType already set by the base loop.
 */
using GameShared.MapGeneration;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public abstract class WrapperPerTypeDecoGenerationPhase : PerTypeDecoGenerationPhase
    {
        private IDecoGenerationPhase m_innerPhase;

        public WrapperPerTypeDecoGenerationPhase(IDecoGenerationPhase innerPhase)
        {
            m_innerPhase = innerPhase;
        }

        protected override void RunPhaseForDecoType(DecoGenerationInputs inputs)
        {
            m_innerPhase.Run(inputs);
        }
    }
}
