/*
 * Progress update where Total is the expected size and Delta the bytes gained since the last
 * update.
 */
using System;

namespace Turbine.Net.Downloads
{
    public class BytesDownloadedEventArgs : EventArgs
    {
        public long Total { get; }

        public long Delta { get; }

        public BytesDownloadedEventArgs(long total, long delta)
        {
            this.Total = total;
            this.Delta = delta;
        }
    }
}
