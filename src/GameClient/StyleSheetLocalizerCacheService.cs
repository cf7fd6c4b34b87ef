using System.Collections.Generic;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    [Turbine.ComponentModel.Service]
    public class StyleSheetLocalizerCacheService
    {
        private Dictionary<string, TextAsset> cache = new Dictionary<string, TextAsset>();
        private Dictionary<string, IPromise<TextAsset>> loading = new Dictionary<string, IPromise<TextAsset>>();

        public StyleSheetLocalizerCacheService() {}

        public static StyleSheetLocalizerCacheService Current
        {
            get { return ServiceProvider.Current.GetRequiredService<StyleSheetLocalizerCacheService>(); }
        }

        /// <summary>
        /// Returns the cached sheet, or the promise already in progress, so each language code
        /// loads its asset only once. A failed load is not reused, so a later call fetches again.
        /// </summary>
        public IPromise<TextAsset> LoadStyleSheetDeferred(string languageCode)
        {
            // Lowercasing makes "EN" and "en" share one asset and one cache entry, named
            // "style.en".
            string assetName = "style." + languageCode.ToLower();
            TextAsset asset;

            if (cache.TryGetValue(assetName, out asset))
            {
                return Promise<TextAsset>.FromValue(asset);
            }
            if (loading.ContainsKey(assetName) && !loading[assetName].IsFailed)
            {
                return loading[assetName];
            }

            var unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // The continuation runs on the Unity scheduler and moves the asset from the loading
            // table to the cache. If the fetch fails, the entry stays in loading until the next
            // call replaces it with a new fetch.
            loading[assetName] = AssetBundleUtils.FetchAssetDeferred<TextAsset>(assetName).Then(unityTaskScheduler, loadedAsset =>
            {
                loading.Remove(assetName);
                cache.Add(assetName, loadedAsset);
                return loadedAsset;
            });
            return loading[assetName];
        }
    }
}
