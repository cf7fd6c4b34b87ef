using Turbine.DependencyInjection;
using Turbine.Resources;

namespace Turbine.StaticResources
{
    /// <summary>
    /// Defines static resource meta for a <see cref="StaticResourceDatabase" />.
    /// </summary>
    public interface IStaticResourceMetadata : IResourceMetadataWithSourcePath, IResourceMetadataWithSize
    {
        /// <summary>
        /// Gets the sha1 hash.
        /// </summary>
        /// <value>
        /// The sha1.
        /// </value>
        string Sha1 { get; }
    }
}
