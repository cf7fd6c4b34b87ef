using System;

namespace Turbine.Mgp.LogUpload
{
	/// <summary>The exception that is thrown when an error occurred when uploading a log to the MGP log upload service.</summary>
	public class LogUploadException : MgpServiceException
	{
		/// <summary>
		/// The service error is kept so callers can inspect the status code behind the failure.
		/// </summary>
		public LogUploadException(MgpServiceError mgpServiceError, string message, Exception innerException = null)
			: base(mgpServiceError, message, innerException)
		{
		}
	}
}
