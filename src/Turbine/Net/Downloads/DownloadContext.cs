/*
 * Passes the download service to a running request; Default is used when none is given.
 */
namespace Turbine.Net.Downloads
{
    public class DownloadContext
    {
        public static DownloadContext Default = new DownloadContext();

        public DownloadService DownloadService { get; protected internal set; }
    }
}
