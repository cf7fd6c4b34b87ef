/*
 * Extension methods that register the service-locator types as singletons in an
 * IServiceCollection. Each overload checks its arguments and returns the collection from the
 * AddSingleton call, so calls can be chained.
 */
namespace Turbine.DependencyInjection
{
    using System;
    using System.Collections.Generic;
    using Turbine.Mgp;

    public static class MgpServiceCollectionExtensions
    {
        public static IServiceCollection AddMgpServiceLocator(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            return serviceCollection.AddSingleton<IMgpServiceLocator, MgpServiceLocator>();
        }

        public static IServiceCollection AddMgpServiceLocator(this IServiceCollection serviceCollection, IDictionary<string, Uri> serviceEndpoints)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
            Guard.Argument.IsNotNull(serviceEndpoints, "serviceEndpoints");

            // The factory passes the caller's dictionary to the MgpServiceLocator constructor,
            // which copies the entries. Entries added to the dictionary after the locator is built
            // do not reach it.
            return serviceCollection.AddSingleton<IMgpServiceLocator>(sp => new MgpServiceLocator(serviceEndpoints));
        }

        /********************************************************************/

        public static IServiceCollection AddMgpServiceLocatorReservation(this IServiceCollection serviceCollection, string serviceName, string environmentKey)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            // The reservation is created here, during registration, so an empty or null
            // serviceName or environmentKey is rejected at this point.
            return serviceCollection.AddSingleton(new MgpServiceLocatorReservation(serviceName, environmentKey));
        }
    }
}
