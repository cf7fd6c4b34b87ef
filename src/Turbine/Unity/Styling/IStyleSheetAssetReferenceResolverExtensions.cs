/*
 * Convenience overloads that fill in defaults and pass each request on to the resolver's
 * three-argument ResolveAsset(assetBundleId, assetId, assetType).
 */
using System;
using Turbine.Unity;
using Turbine;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Defines utility extensions for the <see cref="IStyleSheetAssetReferenceResolver"/> type.
    /// </summary>
    public static class IStyleSheetAssetReferenceResolverExtensions
    {
        public static IPromise<UnityEngine.Object> ResolveAsset(this IStyleSheetAssetReferenceResolver styleSheetAssetReferenceResolver, string assetId, Type assetType = null)
        {
            Guard.Argument.IsNotNull(styleSheetAssetReferenceResolver, "styleSheetAssetReferenceResolver");

            // A null bundle id is passed on unchanged, and a null assetType becomes
            // UnityEngine.Object so that any asset type is accepted.
            return styleSheetAssetReferenceResolver.ResolveAsset(null, assetId, assetType ?? typeof(UnityEngine.Object));
        }

        public static IPromise<T> ResolveAsset<T>(this IStyleSheetAssetReferenceResolver styleSheetAssetReferenceResolver, string assetId) where T : UnityEngine.Object
        {
            Guard.Argument.IsNotNull(styleSheetAssetReferenceResolver, "styleSheetAssetReferenceResolver");

            // Forwards to the bundle-aware generic overload below, with no bundle.
            return styleSheetAssetReferenceResolver.ResolveAsset<T>(null, assetId);
        }

        public static IPromise<T> ResolveAsset<T>(this IStyleSheetAssetReferenceResolver styleSheetAssetReferenceResolver, string assetBundleId, string assetId) where T : UnityEngine.Object
        {
            Guard.Argument.IsNotNull(styleSheetAssetReferenceResolver, "styleSheetAssetReferenceResolver");

            // The resolved object is cast through object to T, so if the resolver returns
            // something that is not a T, the cast throws inside the continuation.
            return styleSheetAssetReferenceResolver.ResolveAsset(assetBundleId, assetId, typeof(T))
                .Then(o => (T)(object)o);
        }
    }
}
