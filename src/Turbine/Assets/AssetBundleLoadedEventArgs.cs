/*
 * Adds the loaded AssetBundle to the bundle event data; unlike the metadata, the bundle is not
 * null-checked.
 */
using UnityEngine;
using Turbine.Assets;

namespace Turbine.Assets
{
    public class AssetBundleLoadedEventArgs : AssetBundleEventArgs
    {
        public AssetBundle AssetBundle
        {
            get;
            private set;
        }

        public AssetBundleLoadedEventArgs(IAssetBundleMetadata assetBundleMetadata, AssetBundle assetBundle) : base(assetBundleMetadata)
        {
            this.AssetBundle = assetBundle;
        }
    }
}
