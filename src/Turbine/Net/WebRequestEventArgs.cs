/*
 * Event data carrying an IWebRequest, checked for null at construction.
 */
using System;

namespace Turbine.Net
{
	public class WebRequestEventArgs : EventArgs
	{
		public IWebRequest WebRequest { get; }

		public WebRequestEventArgs(IWebRequest webRequest)
		{
			Guard.Argument.IsNotNull(webRequest, nameof(webRequest));

			WebRequest = webRequest;
		}
	}
}
