/*
 * Marks one field or property with an asset bundle name, refusing an empty name when the attribute
 * is built.
 */
using System;

namespace GameShared
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class AssetBundleAttribute : Attribute
    {
        public string AssetBundle { get; private set; }

        public AssetBundleAttribute(string assetBundle)
        {
            // Null and whitespace-only names are not caught here.
            if (assetBundle == string.Empty)
            {
                throw new Exception("Error: tried to specify asset bundle with invalid name of empty string");
            }
            AssetBundle = assetBundle;
        }
    }
}
