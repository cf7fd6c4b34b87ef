/*
 * Exception type for websocket failures; the socket puts it on rejected connect, close and send
 * promises.
 */
using System;

namespace Turbine.Net.WebSockets
{
    public class WebSocketException : Exception
    {
        public WebSocketException()
        {
        }

        public WebSocketException(string message)
            : base(message)
        {
        }

        public WebSocketException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
