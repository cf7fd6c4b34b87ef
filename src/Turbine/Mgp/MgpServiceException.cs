/*
 * Exception raised for a service failure, carrying the fields of an MgpServiceError. The fields
 * are copied when the exception is built, so later changes to the error object do not alter the
 * exception. The message comes from the caller, not from the error's Details.
 */
namespace Turbine.Mgp
{
    using System;
    using System.Net;

    public class MgpServiceException : Exception
    {
        public MgpServiceException(MgpServiceError mgpServiceError, string message, Exception innerException = null) :
            base(message, innerException)
        {
            // A null error is rejected before any of its fields are read.
            Guard.Argument.IsNotNull(mgpServiceError, "mgpServiceError");

            this.Name = mgpServiceError.Name;
            this.Details = mgpServiceError.Details;
            this.ErrorCode = mgpServiceError.ErrorCode;
            this.StatusCode = mgpServiceError.StatusCode;
            this.Method = mgpServiceError.Method;
            this.Documentation = mgpServiceError.Documentation;
        }

        /********************************************************************/

        public string Name { get; }

        public string Details { get; }

        public string ErrorCode { get; }

        public HttpStatusCode StatusCode { get; }

        public string Method { get; }

        public string Documentation { get; }
    }
}
