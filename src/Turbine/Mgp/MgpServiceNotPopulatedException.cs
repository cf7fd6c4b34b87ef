/*
 * Raised when the locator holds no entries at all at lookup time. The message and the ServiceName
 * property carry the name that could not be mapped.
 */
namespace Turbine.Mgp
{
    using System;

    public class MgpServiceNotPopulatedException : MgpServiceException
    {
        public MgpServiceNotPopulatedException(MgpServiceError mgpServiceError, string serviceName, Exception innerException = null) :
            base(
                mgpServiceError,
                $"No services have been populated in the client's service locator, cannot map \"{serviceName}\" service.",
                innerException)
        {
            Guard.Argument.IsNotNull(serviceName, "serviceName");

            this.ServiceName = serviceName;
        }

        /********************************************************************/

        public string ServiceName { get; }
    }
}
