using Turbine.ComponentModel;

namespace Turbine.Resources
{
    /// <summary>
    /// Represents options for resource manager.
    /// </summary>
    public class ResourceManagerOptions : SealableObject
    {
        /// <summary>
        /// Gets and sets the resource provider.
        /// </summary>
        public IResourceProvider ResourceProvider { get; set; }

        /// <summary>
        /// Seals the configured provider as well, when it supports sealing, before the options
        /// themselves become sealed.
        /// </summary>
        protected override void OnSealed()
        {
            (ResourceProvider as ISealable)?.Seal();

            base.OnSealed();
        }
    }
}
