/*
 * Registers the client JSON formats in an IServiceCollection. Each method checks the collection
 * for null, registers the instance held in ClientJsonFormats as a singleton for IObjectFormat of
 * its model type, and returns the result of AddSingleton. Because instances are registered, the
 * same format object is handed out on every resolution.
 */
using Turbine.DependencyInjection;

using Turbine.Client;
using Turbine.Client.Json;
using Turbine.IO;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// Extends the <see cref="IServiceCollection"/> interface with extension methods for clients.
    /// </summary>
    public static class ClientJsonServiceCollectionExtensions
    {
        public static IServiceCollection AddBuildMapJsonFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton<IObjectFormat<BuildMap>>(ClientJsonFormats.BuildMap);
        }
        public static IServiceCollection AddBuildEnvironmentJsonFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton<IObjectFormat<BuildEnvironment>>(ClientJsonFormats.Environment);
        }
        public static IServiceCollection AddClientBootstrapperOptionsJsonFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton<IObjectFormat<ClientBootstrapperOptions>>(ClientJsonFormats.ClientBootstrapperOptions);
        }
    }
}
