/*
 * Loads an asset bundle from a file path without blocking. LoadAssetBundleDeferred creates a
 * Deferred, hands a coroutine to the Unity task scheduler and returns the Deferred's promise at
 * once. The coroutine waits on Unity's asynchronous file load, then fails the promise when Unity
 * gives no bundle and succeeds it with the bundle otherwise.
 */
using System;
using System.Collections;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace Turbine.Assets
{
    public class AssetBundleLoader : IAssetBundleLoader
    {
        protected ILogger Logger;

        public IUnityTaskScheduler UnityTaskScheduler
        {
            get;
            private set;
        }

        public AssetBundleLoader(IUnityTaskScheduler uniytTaskScheduler, ILogManager logManager = null)
        {
            this.UnityTaskScheduler = uniytTaskScheduler;
            // Uses the given log manager's logger when one is supplied and returns non-null;
            // otherwise falls back to the static LogManager.
            this.Logger = logManager?.GetLogger(this.GetType()) ?? LogManager.GetLogger(this.GetType());
        }

        public IPromise<AssetBundle> LoadAssetBundleDeferred(IAssetBundleMetadata metadata, string path)
        {
            Guard.Argument.IsNotNullOrEmpty(path, "path");

            var deferred = new Deferred<AssetBundle>();
            // The coroutine suspends at its first yield, so the promise is returned before loading
            // finishes and callers must attach handlers to it rather than expect a result.
            this.UnityTaskScheduler.StartCoroutine(this.LoadAssetBundleCoroutine(deferred, metadata, path));

            return deferred.Promise;
        }

        private IEnumerable LoadAssetBundleCoroutine(Deferred<AssetBundle> deferred, IAssetBundleMetadata metadata, string path)
        {
            AssetBundleCreateRequest loadRequest = AssetBundle.LoadFromFileAsync(path);
            // Yielding the request suspends the coroutine until Unity finishes the load.
            yield return loadRequest;

            // Unity reports a failed load with a null assetBundle, so this check settles the
            // promise either way; the failure message names the path.
            if (loadRequest.assetBundle == null)
            {
                deferred.Fail(new Exception(string.Format("Failed to load asset bundle: {0}", path)));
            }
            else
            {
                deferred.Succeed(loadRequest.assetBundle);
            }
        }
    }
}
