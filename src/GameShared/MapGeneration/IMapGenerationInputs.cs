/*
 * Bundles what a generation run uses: the seed, settings, biome map, logging, task scheduler and a
 * shared random generator, plus a settable slot for the generated map.
 */
using Turbine.Threading.Tasks;

namespace GameShared.MapGeneration
{
    public interface IMapGenerationInputs
    {
        int Seed { get; }

        IMapGenerationSettings Settings { get; }

        IBiomeMap GetBiomeMap();

        void LogInfo(string message);

        ITaskScheduler GetTaskScheduler();

        IGeneratedMap GeneratedMap { get; set; }

        System.Random RandomGenerator { get; }
    }
}
