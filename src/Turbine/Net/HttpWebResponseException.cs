/*
 * Web response exception that also carries the HTTP status code of the failed response.
 */
using System;
using System.Net;

namespace Turbine.Net {
    public class HttpWebResponseException : WebResponseException {
        public HttpStatusCode StatusCode { get; }

        public HttpWebResponseException(IWebResponse webResponse, HttpStatusCode statusCode, string message, Exception innerException) : base(webResponse, message, innerException) {
            this.StatusCode = statusCode;
        }
    }
}
