/*
 * Exposes the size of a download request as an int.
 */
namespace Turbine.Net.Downloads
{
	public interface IDownloadRequestWithSize
	{
		int Size { get; }
	}
}
