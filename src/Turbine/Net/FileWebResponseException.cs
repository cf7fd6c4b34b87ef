/*
 * Exception for a failed file-backed response, such as a missing jar or jar entry; the response it
 * carries may be null.
 */
using System;
using System.Security.Permissions;

namespace Turbine.Net {
    public class FileWebResponseException : WebResponseException {
        public FileWebResponseException(IWebResponse webResponse, string message, Exception innerException = null) : base(webResponse, message, innerException) { }
    }
}
