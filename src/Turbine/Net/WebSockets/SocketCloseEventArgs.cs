/*
 * Carries the code, reason and clean-close flag of a closed connection; only this assembly can set
 * them.
 */
using System;

namespace Turbine.Net.WebSockets
{
    public class SocketCloseEventArgs : EventArgs
    {
        public ushort Code
        {
            get;
            internal set;
        }

        public string Reason
        {
            get;
            internal set;
        }

        public bool WasClean
        {
            get;
            internal set;
        }
    }
}
