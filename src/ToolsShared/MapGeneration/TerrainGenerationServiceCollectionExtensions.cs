/*
 * Registers TileSelectorService as a singleton, so its selector table is built only once, and
 * returns the same collection so calls can be chained.
 */
using Turbine;
using Turbine.DependencyInjection;

namespace ToolsShared.MapGeneration
{
    public static class TerrainGenerationServiceCollectionExtensions
    {
        public static IServiceCollection AddTileSelectorService(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
            serviceCollection.AddSingleton<TileSelectorService>();

            return serviceCollection;
        }

    }
}
