/*
 * Converts a StatusCode to websocket-sharp's close code by numeric cast, so 1000 stays 1000.
 */
using WebSocketSharp;

namespace Turbine.Net.WebSockets
{
    public static class WebSocketSharpExtensions
    {
        public static WebSocketSharp.CloseStatusCode ToWSS( this Turbine.Net.WebSockets.StatusCode code )
        {
            return (WebSocketSharp.CloseStatusCode)code;
        }
    }
}
