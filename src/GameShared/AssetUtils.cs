/*
 * Checks whether an asset exists by looking its name up, as a ResourceId, in the asset bundle
 * manager's resource database; no entry means false.
 */
using Turbine;
using Turbine.Assets;
using Turbine.Resources;

namespace GameShared
{
    public class AssetUtils
    {
        public static bool HasAsset(string assetName)
        {
            var assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();
            var assetInfo = assetBundleManager.ResourceDatabase.GetEntry<AssetInfoResourceDatabaseEntry>((ResourceId)assetName);
            return assetInfo != null;
        }
    }
}
