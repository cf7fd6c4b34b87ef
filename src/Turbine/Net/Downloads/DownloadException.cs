/*
 * Exception carrying the error text of a failed download.
 */
using System;

namespace Turbine.Net.Downloads
{
    public class DownloadException : Exception
    {
        public DownloadException(string message) : base(message) {}
    }
}
