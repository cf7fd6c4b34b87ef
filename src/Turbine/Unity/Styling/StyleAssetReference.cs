using System;
using Turbine.Unity;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Implements a style sheet asset reference.
    /// </summary>
    public class StyleAssetReference : AssetReference, IDeferredValue<UnityEngine.Object>
    {
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAssetReference"/> type.
        /// </summary>
        /// <param name="assetId">Identifies the asset.</param>
        public StyleAssetReference(string assetId) : this(null, assetId, typeof(UnityEngine.Object)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAssetReference"/> type.
        /// </summary>
        /// <param name="assetId">Identifies the asset.</param>
        /// <param name="assetType">The type of the asset.</param>
        public StyleAssetReference(string assetId, Type assetType)
            : this(null, assetId, assetType)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAssetReference"/> type.
        /// </summary>
        /// <param name="assetBundleId">Identifies the asset bundle to load the asset from, or <c>null</c> if the default (none) asset bundle should be used.</param>
        /// <param name="assetId">Identifies the asset.</param>
        public StyleAssetReference(string assetBundleId, string assetId) : this(assetBundleId, assetId, typeof(UnityEngine.Object)) { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAssetReference"/> type.
        /// </summary>
        /// <param name="assetBundleId">Identifies the asset bundle to load the asset from, or <c>null</c> if the default (none) asset bundle should be used.</param>
        /// <param name="assetId">Identifies the asset.</param>
        /// <param name="assetType">The type of the asset.</param>
        public StyleAssetReference(string assetBundleId, string assetId, Type assetType)
            : base(assetBundleId, assetId, assetType)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleAssetReference"/> type.
        /// </summary>
        /// <param name="assetReference">The asset reference to take information from.</param>
        public StyleAssetReference(AssetReference assetReference)
            : base(assetReference.AssetBundleId, assetReference.AssetId, assetReference.AssetType)
        { }
        #endregion

        /// <summary>
        /// Gets the promise that represents the loading of the value.
        /// </summary>
        /// <returns>A promise to the value.</returns>
        public IPromise<UnityEngine.Object> GetValueDeferred()
        {
            // Resolution goes through StyleSystem.Current at call time, so a resolver swapped in
            // later affects references created before the swap.
            return StyleSystem.Current.StyleSheetAssetReferenceResolver.ResolveAsset(this.AssetBundleId, this.AssetId, this.AssetType);
        }
    }
}
