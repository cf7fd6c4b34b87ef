/*
 * Loads one asset from an asset bundle that is already loaded and reports the outcome through a
 * promise. LoadAssetDeferred starts a coroutine on the Unity task scheduler and returns at once.
 * The coroutine checks that every bundle dependency and the asset's own bundle are in the
 * manager's LoadedAssetBundles, requests the asset by source path and type, waits on that request,
 * and then settles the deferred. Each failure fails the deferred with an exception and ends the
 * coroutine; nothing here loads a missing bundle.
 */
using System;
using System.Collections;
using System.Linq;
using Turbine.Collections;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace Turbine.Assets {
    public class AssetLoader : IAssetLoader {
        protected Logging.ILogger Logger;

        public IUnityTaskScheduler UnityTaskScheduler { get; }

        public AssetLoader(IUnityTaskScheduler uniytTaskScheduler, ILogManager logManager = null) {
            UnityTaskScheduler = uniytTaskScheduler;
            Logger = logManager?.GetLogger(GetType()) ?? LogManager.GetLogger(GetType());
        }

        public IPromise<UnityEngine.Object> LoadAssetDeferred(IAssetBundleManager assetBundleManager, IAssetInfoMetadata assetMetadata, Type type) {
            Guard.Argument.IsNotNull(assetMetadata, nameof(assetMetadata));

            // A null type means any UnityEngine.Object.
            type = type ?? typeof(UnityEngine.Object);
            var deferred = new Deferred<UnityEngine.Object>();
            UnityTaskScheduler.StartCoroutine(LoadAssetCoroutine(deferred, assetBundleManager, assetMetadata, type));
            return deferred.Promise;
        }

        private IEnumerable LoadAssetCoroutine(Deferred<UnityEngine.Object> deferred, IAssetBundleManager assetBundleManager, IAssetInfoMetadata assetMetadata, Type type) {
            Guard.Argument.IsNotNull(deferred, nameof(deferred));
            Guard.Argument.IsNotNull(assetMetadata, nameof(assetMetadata));

            // Dependencies come from the manager's resource database, and one counts as missing
            // when its id is not a key in LoadedAssetBundles. Example: dependencies A and B with
            // only A loaded leaves B, which goes into the exception.
            var missingDependencies = assetMetadata.GetAssetBundleDependencies(assetBundleManager.ResourceDatabase)
                .Where(assetBundleDependency => !assetBundleManager.LoadedAssetBundles.ContainsKey(assetBundleDependency));
            if(missingDependencies.Any()) {
                // Logs the whole loaded map as key=value pairs joined by ';' to show which bundles
                // were present.
                Logger.Error("Loaded bundles: " + string.Join(";", (from x in assetBundleManager.LoadedAssetBundles select x.Key + "=" + x.Value).ToArray()));
                Logger.Error($@"Failed to load ""{assetMetadata.ResourceId}"" because the following asset bundle dependencies were not loaded: {string.Join(", ", missingDependencies.Select(abi => abi.Value).ToArray())}");
                deferred.Fail(new AssetLoadDependencyException(assetMetadata.ResourceId, missingDependencies.ToList()));
                // Ending here keeps the deferred from being settled a second time further down.
                yield break;
            }

            AssetBundle assetBundle = null;
            // The asset's own bundle is required as well; a key that maps to a null AssetBundle
            // counts as not loaded.
            if(!assetBundleManager.LoadedAssetBundles.TryGetValue(assetMetadata.AssetBundleId, out assetBundle) || assetBundle == null) {
                var message = $@"Failed to load asset ""{assetMetadata.ResourceId}"". Unable to access its source asset bundle ""{assetMetadata.AssetBundleId}"".";
                var innerException = new AssetLoadException(assetMetadata.ResourceId, message);
                deferred.Fail(innerException);
                yield break;
            }

            AssetBundleRequest request = null;
            // C# forbids yield return inside a try block that has a catch clause, so the request
            // is started inside the try and awaited after it. An exception from LoadAssetAsync
            // fails the deferred directly.
            try {
                request = assetBundle.LoadAssetAsync(assetMetadata.SourcePath, type); 
                if(request == null) {
                    var message = $"Unable to LoadAssetAsync as {type}.";
                    var innerException = new AssetLoadException(assetMetadata.ResourceId, message);
                    deferred.Fail(innerException);
                    yield break;
                }
            } catch(Exception e) {
                deferred.Fail(e);
                yield break;
            }

            yield return request;

            // A finished request with a null asset means nothing at that path could be loaded as
            // the requested type.
            if(null == request.asset) {
                var message = $"Asset exists in bundle, but not as {type}.";
                var innerException = new AssetLoadException(assetMetadata.ResourceId, message);
                deferred.Fail(innerException);
                yield break;
            }

            deferred.Succeed(request.asset);
        }

    }
}
