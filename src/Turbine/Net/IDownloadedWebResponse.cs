/*
 * Exposes a DownloadedPath string for a web response.
 */
namespace Turbine.Net
{
	public interface IDownloadedWebResponse
	{
		string DownloadedPath { get; }
	}
}
