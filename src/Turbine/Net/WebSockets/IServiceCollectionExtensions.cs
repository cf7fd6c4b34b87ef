/*
 * Registers the websocket-sharp factory as the singleton IWebSocketFactory and passes the optional
 * options callback to Configure, returning the same collection for chaining.
 */
using System;

using Turbine.DependencyInjection;

namespace Turbine.Net.WebSockets
{
    public static class IServiceCollectionExtensions
    {
        public static IServiceCollection AddWebSocketSharpFactory(this IServiceCollection serviceCollection, Action<WebSocketOptions> options = null)
        {
            serviceCollection.Configure(options);
            serviceCollection.AddSingleton<IWebSocketFactory, WebSocketSharpFactory>();
            return serviceCollection;
        }
    }
}
