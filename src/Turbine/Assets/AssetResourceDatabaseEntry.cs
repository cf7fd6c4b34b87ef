/*
 * Base database entry for assets, adding a source path and a SHA-1 string to the inherited id and
 * version. The path is held as a SegmentedPath: SourcePath converts it to and from text, while
 * SourcePathSegments exposes the segments directly for the binary format. Equality and hashing use
 * the base values plus the path text and SHA-1.
 */
using System;
using Turbine.Resources;
using Turbine.IO;

namespace Turbine.Assets {
    public class AssetResourceDatabaseEntry : ResourceDatabaseEntry, IAssetMetadata, IEquatable<AssetResourceDatabaseEntry> {

        private SegmentedPath sourcePathSegments;
        private string sha1;

        public AssetResourceDatabaseEntry() { }

        public AssetResourceDatabaseEntry(ResourceId resourceId, uint version, string sourcePath, string sha1)
            : base(resourceId, version) {
            SourcePath = sourcePath;
            Sha1 = sha1;
        }

        public string SourcePath {
            get { return sourcePathSegments.ToString(); }
            // Each set builds a new SegmentedPath from the given string.
            set { this.SetProperty(ref sourcePathSegments, new SegmentedPath(value)); }
        }

        public SegmentedPath SourcePathSegments {
            get { return sourcePathSegments; }
            // Assigns the field directly, without SetProperty, unlike the other setters.
            set { this.sourcePathSegments = value; }
        }

        public string Sha1 {
            get { return sha1; }
            set { this.SetProperty(ref sha1, value); }
        }

        public override bool Equals(object obj) {
            return Equals(obj as AssetResourceDatabaseEntry);
        }

        public override int GetHashCode() {
            return HashUtils.Generate(base.GetHashCode(), SourcePath, Sha1);
        }

        public override string ToString() {
            return $@"{base.ToString()}, Source Path ""{SourcePath}"", Sha1 {Sha1}";
        }

        /// <summary>
        /// Paths are compared as text produced by SourcePath, not as segment objects.
        /// </summary>
        public bool Equals(AssetResourceDatabaseEntry compare) {
            return compare != null
                && base.Equals(compare)
                && Equals(SourcePath, compare.SourcePath)
                && Equals(Sha1, compare.Sha1);
        }

    }
}
