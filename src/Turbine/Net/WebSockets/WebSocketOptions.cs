/*
 * Settings each new socket reads: origin header, library wait time, ping interval (zero or less
 * disables pings) and log level, defaulting to 5 s, 30 s and Off.
 */
using System;

using Turbine.Logging;

namespace Turbine.Net.WebSockets
{
    public sealed class WebSocketOptions
    {
        public string OriginHeader
        {
            get;
            set;
        }

        public TimeSpan Timeout
        {
            get;
            set;
        } = TimeSpan.FromSeconds(5.0);

        public TimeSpan PingFrequency
        {
            get;
            set;
        } = TimeSpan.FromSeconds(30.0);

        public LogLevel LogLevel
        {
            get;
            set;
        } = LogLevel.Off;
    }
}
