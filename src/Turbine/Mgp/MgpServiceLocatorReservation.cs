namespace Turbine.Mgp
{
    /// <summary>
    /// This exists as a placeholder service populated by default when called via
    /// <see cref="Turbine.DependencyInjection.MgpServiceCollectionExtensions.AddMgpServiceLocatorReservation(Turbine.DependencyInjection.IServiceCollection, string, string)"/>.
    /// This can be used to flag to other services that should the service locator be configured by the
    /// consumer with metadata describing a service, it would then call this method to supply the settings
    /// needed to lookup that service.
    /// </summary>
    public class MgpServiceLocatorReservation
    {
        public MgpServiceLocatorReservation(string serviceName, string environmentKey)
        {
            Guard.Argument.IsNotNullOrEmpty(serviceName, "serviceName");
            Guard.Argument.IsNotNullOrEmpty(environmentKey, "environmentKey");

            this.ServiceName = serviceName;
            this.EnvironmentKey = environmentKey;
        }

        /********************************************************************/

        public string ServiceName { get; }

        public string EnvironmentKey { get; }
    }
}
