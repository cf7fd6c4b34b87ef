/*
 * Treats two resource metadata objects as equal when their resource IDs are equal and their
 * versions match; Default is the shared instance, since the constructor is protected.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Resources
{
    /// <summary>
    /// A comparer for resource metadata.
    /// </summary>
    public class ResourceMetadataComparer : IEqualityComparer<IResourceMetadata>
    {
        public static readonly ResourceMetadataComparer Default = new ResourceMetadataComparer();

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        protected ResourceMetadataComparer()
        {
        }

        public bool Equals(IResourceMetadata x, IResourceMetadata y)
        {
            return object.Equals(x.ResourceId, y.ResourceId) && (x.Version == y.Version);
        }

        public int GetHashCode(IResourceMetadata obj)
        {
            // XORs the ID hash with the version hash, which keeps it consistent with Equals: the
            // same ID and version always give the same hash.
            return obj.ResourceId.GetHashCode() ^ obj.Version.GetHashCode();
        }
    }
}
