/*
 * Exposes how many bytes a download has received so far, with an event raised when that count
 * changes.
 */
using System;

namespace Turbine.Net.Downloads
{
	public interface IDownloadRequestWithBytesDownloaded
	{
		long BytesDownloaded { get; }

		event EventHandler<BytesDownloadedEventArgs> BytesDownloadedChanged;
	}
}
