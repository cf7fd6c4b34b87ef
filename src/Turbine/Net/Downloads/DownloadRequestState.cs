/*
 * Names the stages a download request moves through, from not started to completed.
 */
namespace Turbine.Net.Downloads
{
	public enum DownloadRequestState
	{
		NotStarted,
		Queued,
		Started,
		Downloading,
		Completed,
	}
}
