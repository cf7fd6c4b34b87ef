/*
 * Carries the exception and message of a socket error; only this assembly sets them.
 */
using System;

namespace Turbine.Net.WebSockets
{
    public class SocketErrorEventArgs : EventArgs
    {
        public Exception Exception
        {
            get;
            internal set;
        }

        public string Message
        {
            get;
            internal set;
        }
    }
}
