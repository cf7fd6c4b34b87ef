/*
 * Registers JSON format services as singletons on a service collection. One registration is a
 * resolver built from a type-to-format map that a caller callback fills in. The other is
 * ResolvingJsonObjectFormat as the IJsonObjectFormat implementation.
 */
using System;
using System.Collections.Generic;
using Turbine.Json;

namespace Turbine.DependencyInjection
{
    public static class JsonServiceCollectionExtensions
    {
        public static IServiceCollection AddJsonObjectFormatResolver(this IServiceCollection serviceCollection, Action<IDictionary<Type, IJsonObjectFormat>> configureFormats)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            // The callback runs inside the factory against a fresh dictionary, which the resolver
            // then keeps. A null callback leaves that dictionary empty, so lookups find no format.
            return serviceCollection.AddSingleton<IJsonObjectFormatResolver>(sp =>
            {
                Dictionary<Type, IJsonObjectFormat> formats = new Dictionary<Type, IJsonObjectFormat>();

                configureFormats?.Invoke(formats);

                return new JsonObjectFormatResolver(formats);
            });
        }

        public static IServiceCollection AddResolvingJsonObjectFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton<IJsonObjectFormat, ResolvingJsonObjectFormat>();
        }
    }
}
