/*
 * Registers the shared ClientXmlFormats instances as singletons, each method returning the
 * collection for chaining. Reading a property creates its format on first use, so every container
 * registered this way shares one format object per document kind.
 */
namespace Turbine.DependencyInjection
{
    using System;

    using Turbine.Client;
    using Turbine.Client.Xml;
    using Turbine.DependencyInjection;

    public static class ClientXmlServiceCollectionExtensions
    {
        public static IServiceCollection AddBuildMapXmlFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            // The service type is inferred from the property type, so this registers
            // IObjectFormat<BuildMap>; the other two methods register the environment and
            // bootstrapper options formats in the same way.
            return serviceCollection.AddSingleton(
                ClientXmlFormats.BuildMap);
        }

        public static IServiceCollection AddBuildEnvironmentXmlFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton(
                ClientXmlFormats.Environment);
        }

        public static IServiceCollection AddClientBootstrapperOptionsXmlFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton(
                ClientXmlFormats.ClientBootstrapperOptions);
        }
    }
}
