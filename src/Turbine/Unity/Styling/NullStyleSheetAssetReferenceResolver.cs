/*
 * Resolver that answers every asset request with Promise<UnityEngine.Object>.DefaultValue and
 * ignores bundle, id and type; the private constructor leaves Instance as the only instance.
 */
using System;
using Turbine.Unity;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Provides an <see cref="IStyleSheetAssetReferenceResolver"/> implementation that always returns a default asset.
    /// </summary>
    public class NullStyleSheetAssetReferenceResolver : IStyleSheetAssetReferenceResolver
    {
        public static readonly IStyleSheetAssetReferenceResolver Instance = new NullStyleSheetAssetReferenceResolver();

        private NullStyleSheetAssetReferenceResolver()
        { }

        public IPromise<UnityEngine.Object> ResolveAsset(string assetBundleId, string assetId, Type assetType)
        {
            // Returns the same promise for any arguments, null ones included.
            return Promise<UnityEngine.Object>.DefaultValue;
        }            
    }
}
