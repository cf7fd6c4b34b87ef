/*
 * Resolves a service by querying several providers in constructor order and returning the first
 * non-null result, so earlier providers take precedence.
 */
using System;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// Asks each provider in order and returns the first service found.
    /// </summary>
    public class CompositeServiceProvider : IServiceProvider
    {
        private readonly IServiceProvider[] serviceProviders;

        public CompositeServiceProvider(params IServiceProvider[] serviceProviders)
        {
            Guard.Argument.IsNotNull(serviceProviders, nameof(serviceProviders));

            this.serviceProviders = serviceProviders;
        }

        public object GetService(Type serviceType)
        {
            foreach (var serviceProvider in serviceProviders)
            {
                // Null entries are skipped; an empty array, or every provider returning null,
                // gives null.
                var service = serviceProvider?.GetService(serviceType);
                if (service != null)
                {
                    return service;
                }
            }

            return null;
        }
    }
}
