namespace Turbine.Resources
{
    /// <summary>
    /// Represents a resource provider that delegates to a target resource provider.
    /// </summary>
    public abstract class ResourceProviderDecorator : IResourceProvider
    {
        /// <summary>
        /// The target resource provider.
        /// </summary>
        public IResourceProvider Target { get; protected set; }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="target">The target resource provider.</param>
        protected ResourceProviderDecorator(IResourceProvider target = null)
        {
            // The target may be null; the members below then report not resident and return no
            // resource.
            this.Target = target;
        }

        /// <inheritdoc />
        public virtual bool IsResident(IResourceMetadata resourceMetadata)
        {
            // A missing target, or one returning null, counts as not resident.
            return Target?.IsResident(resourceMetadata) ?? false;
        }

        /// <inheritdoc />
        public virtual IResourceInfo GetResource(IResourceMetadata resourceMetadata)
        {
            return Target?.GetResource(resourceMetadata);
        }
        
    }
}
