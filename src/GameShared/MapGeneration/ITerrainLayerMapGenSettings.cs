/*
 * Terrain layer settings: chunking from IChunkableMapLayerSettings, a switch for simplex noise,
 * and octave count, lacunarity and persistence for layered noise. It also sets an iterative
 * optimizer's iteration cap, its starting step size and how that step grows or shrinks, its
 * cost-change bounds and target, and the constraint violation it accepts.
 */
namespace GameShared.MapGeneration
{
    public interface ITerrainLayerMapGenSettings : IChunkableMapLayerSettings, IMapLayerGenerationSettings
    {
        bool UseSimplexNoise { get; }

        float AverageTerrainTypeRadius { get; }

        float TerrainEdgeTypesMultiplier { get; }

        int NumNoiseOctaves { get; }

        float NoiseLacunarity { get; }

        float NoisePersistence { get; }

        int MaxOptimizationIterations { get; }

        float InitialOptimizationStepSize { get; }

        float MinCostChangeComparedToInitial { get; }

        float MaxCostChangeComparedToInitial { get; }

        float DesiredPercentCostChange { get; }

        float OptimizationStepSizeIncrease { get; }

        float OptimizationStepSizeDecrease { get; }

        float MaxAcceptableConstraintViolation { get; }
    }
}
