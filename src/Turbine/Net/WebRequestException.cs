/*
 * Exception for web request failures, with an optional inner exception passed to Exception.
 */
using System;

namespace Turbine.Net
{
	public class WebRequestException : Exception
	{
		public WebRequestException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}
}
