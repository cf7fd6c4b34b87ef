/*
 * Initializes every registered density modifier with the run's inputs, then lets the per-type base
 * loop hand each deco type to a parallelized composition phase that splits the map into areas of
 * the given size.
 */
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine;

namespace ToolsShared.MapGeneration
{
    public class DecoCompositionPhase : WrapperPerTypeDecoGenerationPhase
    {
        public DecoCompositionPhase(int areaSize)
            : base(new ParallelizedDecoCompositionPhase(areaSize))
        {
        }

        public override void Run(DecoGenerationInputs inputs)
        {
            DensityModifiersService densityModifiers = ServiceProvider.Current.GetRequiredService<DensityModifiersService>();
            foreach (IDensityModifier modifier in densityModifiers.GetAllModifiers())
            {
                modifier.Init(inputs);
            }

            base.Run(inputs);
        }
    }
}
