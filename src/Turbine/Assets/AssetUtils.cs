/*
 * Helpers for asset paths and names: a path is a scene when it ends in ".unity" in any letter
 * case, and a resource's bundle name is its normalized value plus ".unity3d".
 */
using System;
using Turbine.Resources;

namespace Turbine.Assets
{
    public static class AssetUtils
    {
        public static bool IsScene(string assetPath)
        {
            Guard.Argument.IsNotNull(assetPath, "assetPath");

            return assetPath.EndsWith(".unity", StringComparison.CurrentCultureIgnoreCase);
        }

        public static string GetAssetBundleName(ResourceId resourceId)
        {
            // A normalized value of "abc" gives "abc.unity3d".
            return string.Format("{0}.unity3d", resourceId.NormalizedValue);
        }
    }
}
