/*
 * Describes one asset in the resource database, adding the id of the asset bundle that holds it to
 * the inherited id, version, source path and SHA-1. IsScene is worked out from the source path on
 * each read rather than stored. A shared comparer orders entries by resource id text, and equality
 * and hashing extend the base versions with the bundle id.
 */
using System;
using System.Collections.Generic;
using Turbine.Resources;

namespace Turbine.Assets {
    public class AssetInfoResourceDatabaseEntry : AssetResourceDatabaseEntry, IAssetInfoMetadata, IEquatable<AssetInfoResourceDatabaseEntry> {

        public static readonly IComparer<AssetInfoResourceDatabaseEntry> NormalizedValueComparer = new AssetInfoResourceIdNormalizedValueComparer();

        public class AssetInfoResourceIdNormalizedValueComparer : IComparer<AssetInfoResourceDatabaseEntry> {
            /// <summary>
            /// Orders by id text alone, using ResourceId.ValueComparison. Version, path and bundle
            /// are ignored, so two entries with equal id values compare as 0.
            /// </summary>
            public int Compare(AssetInfoResourceDatabaseEntry x, AssetInfoResourceDatabaseEntry y) {
                return string.Compare(x.ResourceId.Value, y.ResourceId.Value, ResourceId.ValueComparison);
            }
        }

        private ResourceId assetBundleId;

        public bool IsScene { get { return AssetUtils.IsScene(SourcePath); } }

        public AssetInfoResourceDatabaseEntry() { }

        public AssetInfoResourceDatabaseEntry(ResourceId resourceId, uint version, string sourcePath, string sha1, ResourceId assetBundle)
            : base(resourceId, version, sourcePath, sha1) {
            AssetBundleId = assetBundle;
        }

        public ResourceId AssetBundleId {
            get { return assetBundleId; }
            set { this.SetProperty(ref assetBundleId, value); }
        }

        public override bool Equals(object obj) {
            return Equals(obj as AssetInfoResourceDatabaseEntry);
        }

        public override int GetHashCode() {
            return HashUtils.Generate(base.GetHashCode(), AssetBundleId);
        }

        public override string ToString() {
            return string.Format("{0}, AssetBundleId {1}", base.ToString(), AssetBundleId);
        }

        public bool Equals(AssetInfoResourceDatabaseEntry compare) {
            return compare != null
                && base.Equals(compare)
                && Equals(AssetBundleId, compare.AssetBundleId);
        }

    }
}
