using System;
using Turbine.Net;

namespace Turbine.Mgp.Logs
{
  /// <summary>
  /// Represents an error uploading logs.
  /// </summary>
  public class LogsException : MgpServiceException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LogsException"/> class.
    /// </summary>
    /// <param name="mgpServiceError">The service error.</param>
    /// <param name="message">A message explaining the exception.</param>
    /// <param name="innerException">An optional inner exception.</param>
    public LogsException(MgpServiceError mgpServiceError, string message, Exception innerException = null)
      : base(mgpServiceError, message, innerException)
    {
    }
  }
}
