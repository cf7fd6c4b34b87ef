/*
 * Event payloads naming the request an event concerns; the failed variant also carries the
 * exception, and both reject null arguments through guard checks.
 */
using System;

namespace Turbine.Net.Downloads
{
    public class DownloadRequestEventArgs : EventArgs
    {
        public DownloadRequest DownloadRequest { get; }

        public DownloadRequestEventArgs(DownloadRequest downloadRequest)
        {
            Guard.Argument.IsNotNull(downloadRequest, "downloadRequest");
            this.DownloadRequest = downloadRequest;
        }
    }

    /// <summary>
    /// EndDownload raises Failed with this, passing the request's stored Exception.
    /// </summary>
    public class DownloadRequestFailedEventArgs : DownloadRequestEventArgs
    {
        public Exception Exception { get; }

        public DownloadRequestFailedEventArgs(DownloadRequest downloadRequest, Exception exception) : base(downloadRequest)
        {
            Guard.Argument.IsNotNull(exception, "exception");
            this.Exception = exception;
        }
    }
}
