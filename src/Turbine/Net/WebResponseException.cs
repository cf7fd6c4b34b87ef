using System;

namespace Turbine.Net
{
	/// <summary>
	/// Raised when a request got a failed response; the response, when there is one, stays
	/// readable through <see cref="WebResponse"/>.
	/// </summary>
	public class WebResponseException : Exception
	{
		public IWebResponse WebResponse { get; }

		public WebResponseException(IWebResponse webResponse, string message, Exception innerException = null) : base(message, innerException)
		{
			WebResponse = webResponse;
		}
	}
}
