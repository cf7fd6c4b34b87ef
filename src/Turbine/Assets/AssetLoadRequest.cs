/*
 * Key for one load: a resource id plus the requested type. Equality and hashing use both, so the
 * same id requested as two types counts as two different requests.
 */
using System;
using Turbine.Resources;

namespace Turbine.Assets {
    public class AssetLoadRequest : IEquatable<AssetLoadRequest> {
        public ResourceId ResourceId { get; }
        public Type RequestedType { get; }

        public AssetLoadRequest(ResourceId resourceId, Type requestedType) {
            ResourceId = resourceId;
            RequestedType = requestedType;
        }

        /// <summary>
        /// Null and objects of other types fail the as cast and compare unequal.
        /// </summary>
        public override bool Equals(object obj) {
            var other = obj as AssetLoadRequest;
            return other != null && Equals(other);
        }

        public override int GetHashCode() {
            return HashUtils.Generate(ResourceId, RequestedType);
        }

        public bool Equals(AssetLoadRequest other) {
            return Equals(ResourceId, other.ResourceId)
                && Equals(RequestedType, other.RequestedType);
        }
    }
}
