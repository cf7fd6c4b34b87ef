using Turbine;
using Turbine.DependencyInjection;

namespace GameClient
{
    /// <summary>
    /// An extension class to bootstrap GameModeManager.
    /// </summary>
    public static class GameModeManagerIntegration
    {
        /// <summary>
        /// Adds GameModeManager as a dependency.
        /// </summary>
        /// <param name="serviceCollection">The bootstrapping service collection to add binding configurations to.</param>
        /// <returns>The original serviceConfigurations for chained configurations.</returns>
        public static IServiceCollection AddGameModeManager(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
            GameModeManager manager = new GameModeManager();
            // A single shared instance is built eagerly here, and its constructor also sets
            // GameModeManager.Current.
            serviceCollection.AddSingleton(manager);
            return serviceCollection;
        }
    }
}
