/*
 * Lets an object supply the string pairs of assets it needs bundled.
 */
using System.Collections.Generic;

namespace GameShared {
    internal interface IAssetBundleManifestGeneratorEntry
    {
        IEnumerable<KeyValuePair<string, string>> GetAssetsForBundling();
    }
}
