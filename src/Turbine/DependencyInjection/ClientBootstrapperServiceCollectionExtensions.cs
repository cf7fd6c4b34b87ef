/*
 * Registers the client bootstrapper and its options with the service collection. When loadDefault
 * is set, an options factory reads defaults through the registered IObjectFormat for
 * ClientBootstrapperOptions. A configure callback, if given, is registered next, and
 * ClientBootstrapper is then added as a singleton. The dependency manager has its own registration
 * method.
 */
using System;
using Turbine.Client;
using Turbine.IO;

namespace Turbine.DependencyInjection
{
    public static class ClientBootstrapperServiceCollectionExtensions
    {
        public static IServiceCollection AddClientBootstrapper(this IServiceCollection serviceCollection, Action<ClientBootstrapperOptions> configure)
        {
            // Keeps default loading on when only a callback is given.
            return serviceCollection.AddClientBootstrapper(true, configure);
        }

        public static IServiceCollection AddClientBootstrapper(this IServiceCollection serviceCollection, bool loadDefault = true, Action<ClientBootstrapperOptions> configure = null)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            if (loadDefault)
            {
                serviceCollection.ConfigureFactory(sp =>
                {
                    // A null result from FromDefault becomes empty options, so this factory never
                    // returns null.
                    return ClientBootstrapperOptions.FromDefault(sp.GetRequiredService<IObjectFormat<ClientBootstrapperOptions>>()) ?? new ClientBootstrapperOptions();
                });
            }

            if (configure != null)
            {
                serviceCollection.Configure(configure);
            }

            return serviceCollection.AddSingleton<ClientBootstrapper>(ServiceOptions.None);
        }

        public static IServiceCollection AddClientBootstrapperDependencyManager(this IServiceCollection serviceCollection)
        {
            // The flags are combined with a bitwise or, so both OnlyIfNoService and AutoResolve
            // apply to this one registration.
            return serviceCollection.AddSingleton<ClientBootstrapperDependencyManager>(ServiceOptions.OnlyIfNoService | ServiceOptions.AutoResolve);
        }
    }
}
