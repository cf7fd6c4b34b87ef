/*
 * Creates a socket for an address and connects it, returning a promise.
 */
using System;

using Turbine.Threading.Deferrable;

namespace Turbine.Net.WebSockets
{
    public interface IWebSocketFactory
    {
        IPromise<IWebSocket> CreateAndConnectDeferred( Uri address );
    }
}
