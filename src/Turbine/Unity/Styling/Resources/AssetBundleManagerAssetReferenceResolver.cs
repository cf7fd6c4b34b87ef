/*
 * Resolves style sheet asset references to Unity objects through the registered asset bundle
 * manager, caching results by asset id. Both ids are first mapped through the current string
 * lookup. A cached object returns at once, and a request already loading returns the shared
 * pending promise. Otherwise the asset loads directly, or after its bundle when a bundle id is
 * given.
 */
using System;
using System.Collections.Generic;
using Turbine.Assets;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using TObject = UnityEngine.Object;

namespace Turbine.Unity.Styling.Resources
{
    public class AssetBundleManagerAssetReferenceResolver : IStyleSheetAssetReferenceResolver
    {
        /// <summary>
        /// Keyed by asset id alone, so one asset id under different bundle ids shares one entry.
        /// </summary>
        Dictionary<string, TObject> cache = new Dictionary<string, TObject>();
        /// <summary>
        /// Holds pending loads per asset id, from the start of a load until it completes.
        /// </summary>
        Dictionary<string, IPromise<TObject>> inFlight = new Dictionary<string, IPromise<TObject>>();

        public virtual IPromise<TObject> ResolveAsset(string assetBundleId, string assetId, Type assetType) {
            assetBundleId = StringLookup.Current.GetString(assetBundleId);
            assetId = StringLookup.Current.GetString(assetId);

            TObject value;
            if (this.cache.TryGetValue(assetId, out value))
                return Promise<TObject>.FromValue(value);

            IPromise<TObject> inFlightPromise;
            if (this.inFlight.TryGetValue(assetId, out inFlightPromise))
                return inFlightPromise;

            var assetBundleManager = ServiceProvider.Current.GetRequiredService<IAssetBundleManager>();

            IPromise<TObject> outerDeferrablePromise = null;
            if (String.IsNullOrEmpty(assetBundleId)) {
                outerDeferrablePromise = assetBundleManager.LoadAssetDeferred((ResourceId) assetId, assetType);
            } else {
                outerDeferrablePromise = assetBundleManager.LoadAssetBundleDeferred(assetBundleId).ThenWaitFor((assetBundle) => {
                    return assetBundleManager.LoadAssetDeferred((ResourceId) assetId, assetType);
                });
            }

            var localPromise = new Deferred<TObject>();
            // Stored before the completion handler is attached, so repeat requests in the meantime
            // reuse this promise.
            this.inFlight[assetId] = localPromise.Promise;
            outerDeferrablePromise.Always((result, exc) => {
                // A subclass can turn a failure into a fallback value, which is then cached like a
                // loaded result.
                if (exc != null && this.HandleException(assetBundleId, assetId, exc, out result))
                    exc = null;

                if (exc == null) {
                    this.cache[assetId] = result;
                    localPromise.Succeed(result);
                } else {
                    localPromise.Fail(exc);
                }

                this.inFlight.Remove(assetId);
            });

            return localPromise.Promise;
        }

        /// <summary>
        /// By default there is no fallback, so load failures reach the callers.
        /// </summary>
        protected virtual bool HandleException (string assetBundleId, string assetId, Exception exc, out TObject fallbackValue) {
            fallbackValue = null;
            return false;
        }
    }
}
