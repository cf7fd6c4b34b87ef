/*
 * Web response that adds an FTP status code.
 */
using System.Net;

namespace Turbine.Net
{
	public interface IFtpWebResponse : IWebResponse
	{
		FtpStatusCode StatusCode { get; }
	}
}
