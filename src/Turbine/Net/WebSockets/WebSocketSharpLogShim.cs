/*
 * Translates log levels between Turbine and websocket-sharp in both directions and forwards
 * library log entries to a Turbine logger. The socket calls ToWSSLogLevel to set the library's
 * threshold and, unless logging is Off, installs Log as the library's output callback, which maps
 * each entry's level back with ToTurbineLogLevel. The two mappings match level for level except
 * that Off goes to Fatal and cannot come back, since the reverse switch has no source for Off.
 */
using System;

using WebSocketSharp;

namespace Turbine.Net.WebSockets
{
    public static class WebSocketSharpLogShim
    {
        public static WebSocketSharp.LogLevel ToWSSLogLevel( Turbine.Logging.LogLevel logLevel )
        {
            switch ( logLevel )
            {
                // Off maps to Fatal, the narrowest threshold in this mapping; the socket also
                // swaps in a no-op output when Off, so even fatal entries are dropped.
                case Turbine.Logging.LogLevel.Off:
                    return WebSocketSharp.LogLevel.Fatal;
                case Turbine.Logging.LogLevel.Trace:
                    return WebSocketSharp.LogLevel.Trace;
                case Turbine.Logging.LogLevel.Debug:
                    return WebSocketSharp.LogLevel.Debug;
                case Turbine.Logging.LogLevel.Information:
                    return WebSocketSharp.LogLevel.Info;
                case Turbine.Logging.LogLevel.Warning:
                    return WebSocketSharp.LogLevel.Warn;
                case Turbine.Logging.LogLevel.Error:
                    return WebSocketSharp.LogLevel.Error;
                case Turbine.Logging.LogLevel.Fatal:
                    return WebSocketSharp.LogLevel.Fatal;
                // Any level not listed, including a value cast from outside the enum, throws
                // instead of falling back to a default.
                default:
                    throw new ArgumentException( "Unexpected Turbine.Logging.LogLevel " + logLevel );
            }
        }

        public static Turbine.Logging.LogLevel ToTurbineLogLevel( WebSocketSharp.LogLevel logLevel )
        {
            switch ( logLevel )
            {
                case WebSocketSharp.LogLevel.Trace:
                    return Turbine.Logging.LogLevel.Trace;
                case WebSocketSharp.LogLevel.Debug:
                    return Turbine.Logging.LogLevel.Debug;
                case WebSocketSharp.LogLevel.Info:
                    return Turbine.Logging.LogLevel.Information;
                case WebSocketSharp.LogLevel.Warn:
                    return Turbine.Logging.LogLevel.Warning;
                case WebSocketSharp.LogLevel.Error:
                    return Turbine.Logging.LogLevel.Error;
                case WebSocketSharp.LogLevel.Fatal:
                    return Turbine.Logging.LogLevel.Fatal;
                default:
                    throw new ArgumentException( "Unexpected WebSocketSharp.LogLevel " + logLevel );
            }
        }

        public static void Log( Turbine.Logging.ILogger nativeLogger, WebSocketSharp.LogData logData, string logFile )
        {
            // The logFile argument is ignored; only the converted level and the message reach the
            // Turbine logger.
            nativeLogger.Log( ToTurbineLogLevel( logData.Level ), logData.Message );
        }
    }
}
