using System.Collections.Generic;

namespace GameShared {
    /// <summary>
    /// The standard (server) implementation of AssetBundleManifestGenerator will use
    /// static data to determine which assets go in which bundles, but this static data is
    /// not available on the client. The client should use an implementation which discovers
    /// the exact same structure
    /// </summary>
    internal interface IAssetBundleManifestGenerator
    {
        /// <summary>
        /// Using resource file paths, populate a dictionary
        /// </summary>
        void PopulateAssetsForBundling(IDictionary<string, HashSet<string>> bundlesToAssets);
    }
}
