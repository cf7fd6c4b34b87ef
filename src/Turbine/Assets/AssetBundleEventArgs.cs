/*
 * Event data that carries the metadata of one asset bundle; the constructor rejects null metadata
 * through Guard, so handlers can read AssetBundleMetadata without a null check.
 */
using System;
using Turbine.Assets;

namespace Turbine.Assets
{
    public class AssetBundleEventArgs : EventArgs
    {
        public IAssetBundleMetadata AssetBundleMetadata
        {
            get;
            private set;
        }

        public AssetBundleEventArgs(IAssetBundleMetadata assetBundleMetadata)
        {
            Guard.Argument.IsNotNull(assetBundleMetadata, "assetBundleMetadata");
            this.AssetBundleMetadata = assetBundleMetadata;
        }
    }
}
