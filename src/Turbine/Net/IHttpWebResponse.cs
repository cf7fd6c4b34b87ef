/*
 * Web response that adds an HTTP status code.
 */
using System.Net;

namespace Turbine.Net
{
	public interface IHttpWebResponse : IWebResponse
	{
		HttpStatusCode StatusCode { get; }
	}
}
