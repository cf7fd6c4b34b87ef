/*
 * Describes one asset bundle in the resource database. On top of the inherited id, version, source
 * path and SHA-1, it carries a CRC, a byte size, a content hash, the ids of the bundles it depends
 * on and the ids of the groups it belongs to. Every public setter goes through SetProperty, and
 * OnSealed replaces both id lists with read-only versions before the base sealing runs. Equality,
 * hashing and ToString all start from the base values and then add these fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using Turbine.Resources;

namespace Turbine.Assets {
    public class AssetBundleResourceDatabaseEntry : AssetResourceDatabaseEntry, IAssetBundleMetadata, IEquatable<AssetBundleResourceDatabaseEntry> {

        private long size;
        private uint crc;
        private string hash;
        private IList<ResourceId> dependencies;
        private IList<ResourceId> groups;

        public AssetBundleResourceDatabaseEntry() { }

        public AssetBundleResourceDatabaseEntry(ResourceId resourceId, uint version, string sourcePath, string sha1, uint crc, long size, string hash, IList<ResourceId> dependencies, IList<ResourceId> groups)
            : base(resourceId, version, sourcePath, sha1) {
            Groups = groups;
            Crc = crc;
            Hash = hash;
            Size = size;
            Dependencies = dependencies;
        }

        public long Size {
            get { return size; }
            set { this.SetProperty(ref size, value); }
        }

        public uint Crc {
            get { return crc; }
            set { this.SetProperty(ref crc, value); }
        }

        public string Hash {
            get { return hash; }
            set { this.SetProperty(ref hash, value); }
        }

        public IList<ResourceId> Dependencies {
            get { return dependencies; }
            set { this.SetProperty(ref dependencies, value); }
        }

        public IList<ResourceId> Groups {
            get { return groups; }
            set { this.SetProperty(ref groups, value); }
        }

        /// <summary>
        /// Wraps both lists as read-only, writing the fields directly rather than through the
        /// setters. It does this before base.OnSealed so the wrapped lists are already in place
        /// when sealing finishes.
        /// </summary>
        protected override void OnSealed() {
            dependencies = Collections.ReadOnlyCollectionUtils.Create(dependencies);
            groups = Collections.ReadOnlyCollectionUtils.Create(groups);
            base.OnSealed();
        }

        public override bool Equals(object compare) {
            // Objects of any other type, and null, become null through the as cast, and the typed
            // Equals rejects null.
            return Equals(compare as AssetBundleResourceDatabaseEntry);
        }

        public override int GetHashCode() {
            return HashUtils.Generate(base.GetHashCode(), Groups, Crc, Size, Hash, Dependencies);
        }

        public override string ToString() {
            // A null list formats as an empty slot, because the null-conditional chain yields null
            // and string.Format writes null as empty text.
            return string.Format("{0}, Groups \"{1}\", UnityCRC {2}, Size {3}, Hash {4}, Dependencies \"{5}\"",
                base.ToString(),
                Groups?.Select(id => id.ToString()).Join(","),
                Crc,
                Size,
                Hash,
                Dependencies?.Select(id => id.ToString()).Join(","));
        }

        /// <summary>
        /// The two id lists are compared with SafeSequenceEqual rather than by reference; the
        /// scalar fields use plain Equals.
        /// </summary>
        public bool Equals(AssetBundleResourceDatabaseEntry compare) {
            return compare != null
                && base.Equals(compare)
                && Groups.SafeSequenceEqual(compare.Groups)
                && Equals(Crc, compare.Crc)
                && Equals(Size, compare.Size)
                && Equals(Hash, compare.Hash)
                && Dependencies.SafeSequenceEqual(compare.Dependencies);
        }

    }
}
