/*
 * Unloads an asset bundle, either immediately or through a deferred promise. UnloadAssetBundle
 * passes disposeAll straight to AssetBundle.Unload and does nothing when the bundle is null.
 */
using UnityEngine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace Turbine.Assets {
    public class AssetBundleUnloader : IAssetBundleUnloader {
        protected Logging.ILogger Logger;

        public IUnityTaskScheduler UnityTaskScheduler { get; }

        public AssetBundleUnloader(ILogManager logManager = null) {
            Logger = logManager?.GetLogger(GetType()) ?? LogManager.GetLogger(GetType());
        }

        public void UnloadAssetBundle(IAssetBundleMetadata metadata, AssetBundle assetBundle, bool disposeAll) {
            assetBundle?.Unload(disposeAll);
        }

        public IPromise UnloadAssetBundleDeferred(IAssetBundleMetadata metadata, AssetBundle assetBundle, bool disposeAll) {
            // The promise comes from Deferred.Start wrapped around the synchronous unload.
            return Deferred.Start(() => UnloadAssetBundle(metadata, assetBundle, disposeAll));
        }
    }
}
