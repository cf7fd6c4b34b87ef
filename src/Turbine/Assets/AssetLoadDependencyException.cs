using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Resources;
using Turbine.Collections;

namespace Turbine.Assets {
    public class AssetLoadDependencyException : AssetLoadException {
        /// <summary>
        /// Gets a collection of the asset bundle IDs that are missing and required.
        /// </summary>
        /// <value>The asset bundle IDs that are missing.</value>
        public IList<ResourceId> AssetBundleIds { get; }

        /// <summary>
        /// As in the other exceptions, the message is built before the null-or-empty guard is
        /// checked.
        /// </summary>
        public AssetLoadDependencyException(ResourceId assetId, IList<ResourceId> assetBundleIds, string message = null, Exception innerException = null)
            : base(assetId, message ?? CreateMessage(assetId, assetBundleIds), innerException) {
            Guard.Argument.IsNotNullOrEmpty(assetBundleIds, nameof(assetBundleIds));

            AssetBundleIds = Collections.ReadOnlyCollectionUtils.Create(assetBundleIds);
        }

        private static string CreateMessage(ResourceId assetId, IList<ResourceId> assetBundleIds) {
            // Same text that AssetLoader logs, so logs and exception messages match.
            return $@"Failed to load ""{assetId}"" because the following asset bundle dependencies were not loaded: {string.Join(", ", assetBundleIds.Select(abi => abi.Value).ToArray())}";
        }

    }
}
