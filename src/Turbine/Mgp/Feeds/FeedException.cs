/*
 * Exception for feed failures that passes the MgpServiceError, message and optional inner
 * exception to its base.
 */
namespace Turbine.Mgp.Feeds
{
    using System;

    public class FeedException : MgpServiceException
    {
        public FeedException(MgpServiceError mgpServiceError, string message, Exception innerException = null)
            : base(mgpServiceError, message, innerException)
        {

        }
    }
}
