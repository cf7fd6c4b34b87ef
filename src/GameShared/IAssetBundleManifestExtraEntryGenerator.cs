namespace GameShared {
    using System.Collections.Generic;

    /// <summary>
    /// For certain asset types, the required set of dependencies may not be solely defined based on
    /// strings. In those cases, we may need to do a little more introspection to make sure the required
    /// assets are added to the manifest.
    /// </summary>
    internal interface IAssetBundleManifestExtraEntryGenerator
    {
        /// <summary>
        /// Extra pairs on top of the string-based dependencies.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> GetExtraAssetsForBundling();
    }
}
