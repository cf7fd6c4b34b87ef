/*
 * Exposes a download's progress as a percentage, with an event raised when it changes.
 */
using System;

namespace Turbine.Net.Downloads
{
	public interface IDownloadRequestWithProgress
	{
		float PercentDownloaded { get; }

		event EventHandler<EventArgs> PercentDownloadedChanged;
	}
}
