/*
 * Settings contract for the decoration layer: its file names, tree height and subtree load and
 * unload limits, Poisson point spacing and fill, and the parameters of a gradient-based placement
 * optimizer. The optimizer parameters cover step multipliers, decay rates, violation checks and
 * removal fractions, the pass limit, and the cost tolerance. The layer file path comes from
 * IMapLayerGenerationSettings.
 */
namespace GameShared.MapGeneration
{
    public interface IDecoLayerMapGenSettings : IMapLayerGenerationSettings
    {
        int CompositionAreaSize { get; }

        string RootFilename { get; }

        string FilenamePrefix { get; }

        string FileExtension { get; }

        int MaxTreeHeight { get; }

        int MaxSubTreesToLoad { get; }

        int SubTreesToUnloadAtATime { get; }

        float PoissonPointGranularity { get; }

        float PoissonFillPercent { get; }

        int CriticalViolationCheckInterval { get; }

        float CriticalViolationRemovalFraction { get; }

        float MaxAcceptableConstraintCost { get; }

        float ConstantGradientMultiplier { get; }

        float BaseSlowingGradientMultiplier { get; }

        float SlowingGradientDecayRate { get; }

        float AdamBaseGradientMultiplier { get; }

        float AdamGradientDecayRate { get; }

        float AdamSquaredGradientDecayRate { get; }

        /// <summary>
        /// Supplies the strategy that turns a gradient into a position update, as defined by
        /// IGradientUpdateMethod.
        /// </summary>
        IGradientUpdateMethod GradientUpdater { get; }

        float CriticalObjectOverlapFraction { get; }

        int MaxOptimizationPasses { get; }

        int CostCheckInterval { get; }

        float OptimizationPostprocessReAddFraction { get; }
    }
}
