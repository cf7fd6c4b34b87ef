namespace Turbine.StaticResources
{
    /// <summary>
    /// Defines the output target for a particular resource.
    /// </summary>
    public enum BuildOutputTarget
    {
        /// <summary>
        /// A client
        /// </summary>
        Client,

        /// <summary>
        /// A service
        /// </summary>
        Service
    }
}
