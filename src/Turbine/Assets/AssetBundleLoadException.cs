/*
 * Exception for a failed asset bundle load that keeps the bundle's metadata, which must not be
 * null, and exposes it as a database entry when it is one.
 */
using System;

namespace Turbine.Assets
{
    public class AssetBundleLoadException : Exception
    {
        public IAssetBundleMetadata Metadata
        {
            get;
            private set;
        }

        /// <summary>
        /// Null when the metadata is some other IAssetBundleMetadata type, because the cast uses
        /// as.
        /// </summary>
        public AssetBundleResourceDatabaseEntry DatabaseEntry => this.Metadata as AssetBundleResourceDatabaseEntry;

        /// <summary>
        /// A null message is replaced with text built from the metadata's ResourceId.
        /// </summary>
        public AssetBundleLoadException(IAssetBundleMetadata assetBundleMetadata, string message = null, Exception innerException = null) : base(message ?? CreateMessage(assetBundleMetadata), innerException)
        {
            Guard.Argument.IsNotNull(assetBundleMetadata, "assetBundleMetadata");
            this.Metadata = assetBundleMetadata;
        }

        private static string CreateMessage(IAssetBundleMetadata assetBundleMetadata)
        {
            return string.Format("Fail to load asset bundle \"{0}.", assetBundleMetadata.ResourceId);
        }
    }
}
