/*
 * Creates websocket-sharp sockets from one shared options object and logger, giving each an id for
 * its log lines; the returned promise yields the socket once ConnectDeferred has succeeded.
 */
using System;

using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace Turbine.Net.WebSockets
{
    internal class WebSocketSharpFactory : IWebSocketFactory
    {
        protected ILogger Log
        {
            get;
            private set;
        }

        public WebSocketOptions Options
        {
            get;
            private set;
        }

        public WebSocketSharpFactory(ILogManager logManager, WebSocketOptions options)
        {
            Log = logManager.GetLogger<WebSocketSharpFactory>();
            Options = options;
        }

        public IPromise<IWebSocket> CreateAndConnectDeferred( Uri address )
        {
            // Ids start at 0 and rise by one per call; they only tag log output.
            WebSocketSharpSocket websocket = new WebSocketSharpSocket(_nextId++, address, Log, Options);
            return Deferred.StartWaitFor(() => websocket.ConnectDeferred()).Then(() => (IWebSocket)websocket);
        }

        private uint _nextId;
    }
}
