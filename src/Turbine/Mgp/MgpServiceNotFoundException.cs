/*
 * Raised when the locator has entries but none for the requested name. The message and the
 * ServiceName property both carry that name.
 */
namespace Turbine.Mgp
{
    using System;

    public class MgpServiceNotFoundException : MgpServiceException
    {
        public MgpServiceNotFoundException(MgpServiceError mgpServiceError, string serviceName, Exception innerException = null) :
            base(
                mgpServiceError,
                $"No endpoint is available for the \"{serviceName}\" service.",
                innerException)
        {
            Guard.Argument.IsNotNull(serviceName, "serviceName");

            this.ServiceName = serviceName;
        }

        /********************************************************************/

        public string ServiceName { get; }
    }
}
