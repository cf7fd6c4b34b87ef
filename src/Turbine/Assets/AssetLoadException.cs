using System;
using Turbine.Resources;

namespace Turbine.Assets {
    public class AssetLoadException : Exception {

        /// <summary>
        /// Gets the asset ID that encoundered a loading issue.
        /// </summary>
        /// <value>The asset ID that encountered an loading issue.</value>
        public ResourceId AssetId { get; }

        /// <summary>
        /// With no message given, the text becomes Failed to load "&lt;id&gt;".
        /// </summary>
        public AssetLoadException(ResourceId assetId, string message = null, Exception innerException = null)
            : base(message ?? CreateMessage(assetId), innerException) {
            AssetId = assetId;
        }

        private static string CreateMessage(ResourceId assetId) {
            return $@"Failed to load ""{assetId}"".";
        }

    }
}
