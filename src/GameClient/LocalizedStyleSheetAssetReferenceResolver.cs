/*
 * Resolves style sheet asset references through the asset bundle manager, first translating any
 * bundle or asset ID that starts with "$" by looking up the remainder as a localization key. It
 * returns a default promise when an argument is missing or localization has not finished
 * initializing, and treats every load exception as handled with a null fallback.
 */
using System;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Styling.Resources;
using UnityEngine;

namespace GameClient
{
    public class LocalizedStyleSheetAssetReferenceResolver : AssetBundleManagerAssetReferenceResolver
    {
        public override IPromise<UnityEngine.Object> ResolveAsset(string assetBundleId, string assetId, Type assetType)
        {
            if (string.IsNullOrEmpty(assetBundleId) || string.IsNullOrEmpty(assetId) || assetType == null)
            {
                return Promise<UnityEngine.Object>.DefaultValue;
            }

            var localization = LocalizationService.Current;
            // IsInitialized turns true only after InitializeDeferred has loaded the locale
            // dictionary, so earlier lookups would miss.
            if (localization == null || !localization.IsInitialized)
            {
                return Promise<UnityEngine.Object>.DefaultValue;
            }

            return base.ResolveAsset(GetLocalizedValue(assetBundleId), GetLocalizedValue(assetId), assetType);
        }

        private string GetLocalizedValue(string value)
        {
            if (value != null && value.StartsWith("$"))
            {
                var key = value.Substring(1);
                // For "$ABC" the key is "ABC"; with changeOnFallback false a missing key comes
                // back as the bare key, without arrow markers.
                return LocalizationService.Current.Get(key, changeOnFallback: false);
            }

            return value;
        }

        protected override bool HandleException(string assetBundleId, string assetId, Exception exc, out UnityEngine.Object fallbackValue)
        {
            // NOTE: We will ignore all exceptions when loading stylesheets to avoid crashes while binding
            fallbackValue = null;
            return true;
        }
    }
}
