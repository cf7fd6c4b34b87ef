/*
 * Adds two deco generation services to a dependency-injection collection. Each extension method
 * checks the collection for null and returns that same collection, so the calls can be chained.
 */
using Turbine;
using Turbine.DependencyInjection;

namespace ToolsShared.MapGeneration
{
    public static class DecoGenerationServiceCollectionExtensions
    {
        /// <summary>
        /// Both services are registered as singletons, so every deco generation step shares one
        /// instance.
        /// </summary>
        public static IServiceCollection AddDensityModifiersService(this IServiceCollection serviceCollection)
        {
            // A null collection fails here, before anything is registered.
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            serviceCollection.AddSingleton<DensityModifiersService>();

            return serviceCollection;
        }

        public static IServiceCollection AddConstraintsService(this IServiceCollection serviceCollection)
        {
            // Same check as in AddDensityModifiersService, so either method can be called first.
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            serviceCollection.AddSingleton<DecoConstraintsService>();

            return serviceCollection;
        }
    }
}
