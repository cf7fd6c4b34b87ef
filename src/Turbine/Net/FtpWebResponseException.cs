/*
 * Web response exception that also carries the FTP status code of the failed response.
 */
using System;
using System.Net;

namespace Turbine.Net {
    public class FtpWebResponseException : WebResponseException {
        public FtpStatusCode StatusCode { get; }
        public FtpWebResponseException(IWebResponse webResponse, FtpStatusCode statusCode, string message, Exception innerException) : base(webResponse, message, innerException) {
            this.StatusCode = statusCode;
        }
    }
}
