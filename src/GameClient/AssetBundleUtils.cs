/*
 * Resolves asset names through the asset bundle manager's resource database. FetchAssetDeferred
 * looks up the entry, loads the bundle that entry names, then loads the asset and returns a
 * promise for it. HasAsset only checks that the database has an entry.
 */
using GameClient;
using System;
using System.Linq;
using Turbine;
using Turbine.Assets;
using Turbine.Resources;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public static class AssetBundleUtils
    {
        public static IPromise<T> FetchAssetDeferred<T>(string assetName) where T : UnityEngine.Object
        {
            IAssetBundleManager assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();
            ResourceId assetId = (ResourceId)assetName;
            var entry = assetBundleManager.ResourceDatabase.GetEntry<AssetInfoResourceDatabaseEntry>(assetId);
            if (entry == null)
            {
                // A missing entry gives a rejected promise rather than a thrown exception, so
                // callers see the failure in their promise chain.
                return Promise<T>.FromException(new ArgumentException($"Failed to get GetEntry from the ResourceDatabase for {assetName}"));
            }
            // The asset is requested only after its bundle has finished loading; the loaded
            // bundles passed to the callback are not used.
            IPromise<T> result = assetBundleManager.LoadAssetBundleDeferred(entry.AssetBundleId).ThenWaitFor((assetBundles) =>
            {
                return assetBundleManager.LoadAssetDeferred<T>(assetId);
            });
            return result;
        }
        public static bool HasAsset(string assetName)
        {
            IAssetBundleManager assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();
            var entry = assetBundleManager.ResourceDatabase.GetEntry<AssetInfoResourceDatabaseEntry>((ResourceId)assetName);
            
            return entry != null;
        }
    }
}
