using System;

namespace Turbine.Resources
{
    /// <summary>
    /// Represents a resource metadata.
    /// </summary>
    public class ResourceMetadata : IResourceMetadata
    {
        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="resourceId">The resource ID.</param>
        /// <param name="version">The resource version.</param>
        public ResourceMetadata(ResourceId resourceId, uint version)
        {
            // The version is not checked, and zero is accepted.
            Guard.Argument.IsNotNull(resourceId, "resourceId", "A resource id must be specified.");
            

            ResourceId = resourceId;
            Version = version;
        }

        /// <inheritdoc />
        public ResourceId ResourceId { get; }

        /// <inheritdoc />
        public uint Version { get; }
    }
}
