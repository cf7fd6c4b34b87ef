using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;

namespace Turbine.Assets {
    /// <summary>
    /// Exception if there any issues with loading a collection of asset bundles.
    /// </summary>
    public class AssetBundleResourceException : Exception {

        /// <summary>
        /// Gets the asset bundle IDs that encountered an loading issue.
        /// </summary>
        /// <value>The asset bundle IDs that encountered an loading issue.</value>
        public IList<Resources.ResourceId> AssetBundleIds { get; }

        /// <summary>
        /// The message is built before the guard runs. With a null list and no message,
        /// CreateMessage throws before Guard can report it.
        /// </summary>
        public AssetBundleResourceException(IList<Resources.ResourceId> assetBundleIds, string message = null, Exception innerException = null)
            : base(message ?? CreateMessage(assetBundleIds), innerException) {
            Guard.Argument.IsNotNullOrEmpty(assetBundleIds, nameof(assetBundleIds));

            AssetBundleIds = Collections.ReadOnlyCollectionUtils.Create(assetBundleIds);
        }

        private static string CreateMessage(IList<Resources.ResourceId> assetBundleIds) {
            // Lists raw id values, for example "a, b".
            return $@"The follow asset bundles have resources errors: {string.Join(", ", assetBundleIds.Select(abi => abi.Value).ToArray())}";
        }

    }
}
