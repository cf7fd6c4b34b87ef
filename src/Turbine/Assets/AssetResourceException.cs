using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;

namespace Turbine.Assets {
    public class AssetResourceException : Exception {

        /// <summary>
        /// Gets the asset IDs that encountered a loading issue.
        /// </summary>
        /// <value>The asset IDs that encountered an loading issue.</value>
        public IList<Resources.ResourceId> AssetIds { get; }

        /// <summary>
        /// Guard runs after the message is built, so a null list fails inside CreateMessage first.
        /// </summary>
        public AssetResourceException(IList<Resources.ResourceId> assetIds, string message = null, Exception innerException = null)
            : base(message ?? CreateMessage(assetIds), innerException) {
            Guard.Argument.IsNotNullOrEmpty(assetIds, nameof(assetIds));

            AssetIds = Collections.ReadOnlyCollectionUtils.Create(assetIds);
        }

        private static string CreateMessage(IList<Resources.ResourceId> assetIds) {
            return $@"The follow assets have resources errors: {string.Join(", ", assetIds.Select(abi => abi.Value).ToArray())}";
        }

    }
}
