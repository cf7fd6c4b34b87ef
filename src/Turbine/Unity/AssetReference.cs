using System;

namespace Turbine.Unity
{
    /// <summary>
    /// Names an asset by its id, the asset bundle it is in (<c>null</c> for the default bundle)
    /// and the type of asset to load.
    /// </summary>
    public class AssetReference
    {
        public AssetReference(string assetBundleId, string assetId, Type assetType)
        {
            AssetBundleId = assetBundleId;
            AssetId = assetId;
            AssetType = assetType;
        }

        public string AssetBundleId { get; set; }

        public string AssetId { get; set; }

        public Type AssetType { get; set; }
    }
}
