using System;

using Turbine.ComponentModel;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources
{
    /// <summary>
    /// Defines a entry in a <see cref="StaticResourceDatabase" />.
    /// </summary>
    public class StaticResourceDatabaseEntry
        : ResourceDatabaseEntry,
        IStaticResourceMetadata,
        IEquatable<StaticResourceDatabaseEntry>
    {
        /// <summary>
        /// Stores the source path.
        /// </summary>
        private SegmentedPath sourcePathSegments;

        /// <summary>
        /// Size and sha1 change through SetProperty, so setting them raises change notification.
        /// </summary>
        private long size;

        private string sha1;

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticResourceDatabaseEntry" /> class.
        /// </summary>
        public StaticResourceDatabaseEntry()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticResourceDatabaseEntry" /> class.
        /// </summary>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="sha1">The sha1.</param>
        /// <param name="sourcePath">The raw source path.</param>
        /// <param name="size">The size.</param>
        /// <param name="version">The version.</param>
        public StaticResourceDatabaseEntry(ResourceId resourceId, string sha1, string sourcePath, long size, uint version)
            : base(resourceId, version)
        {
            // These go through the property setters, so SourcePath is split into segments here and
            // change notification fires.
            Sha1 = sha1;
            SourcePath = sourcePath;
            Size = size;
        }

        /// <summary>
        /// Gets or sets the source path. The path can be segmented by the '/' character.
        /// </summary>
        /// <value>
        /// The source path.
        /// </value>
        public string SourcePath
        {
            get
            {
                // The string form is rebuilt from the stored segments each time it is read.
                return sourcePathSegments.ToString();
            }
            set
            {
                // The string is parsed into segments once, on set. The segments are what the
                // binary formats read and write.
                var newSegments = new SegmentedPath(value);

                // Setting an equal path goes through SetProperty like the other properties.
                this.SetProperty(ref sourcePathSegments, newSegments);
            }
        }

        /// <summary>
        /// Gets or sets the source path segmented.
        /// </summary>
        /// <value>
        /// The source path segmented.
        /// </value>
        public SegmentedPath SourcePathSegments
        {
            get
            {
                return sourcePathSegments;
            }
            set
            {
                // This assigns the field directly and skips SetProperty, so setting segments
                // raises no change notification. Binary readers use this setter.
                sourcePathSegments = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the resource file.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public long Size
        {
            get { return size; }
            set { this.SetProperty(ref size, value); }
        }

        /// <summary>
        /// Gets or sets the sha1 hash.
        /// </summary>
        /// <value>
        /// The sha1.
        /// </value>
        public string Sha1
        {
            get { return sha1; }
            set { this.SetProperty(ref sha1, value); }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as StaticResourceDatabaseEntry);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Size and SourcePath are left out of the hash. That keeps it consistent with Equals,
            // because equal entries always share the base hash and Sha1.
            return HashUtils.Generate(base.GetHashCode(), Sha1);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}, Sha1 {1}", base.ToString(), Sha1);
        }

        /// <summary>
        /// Two entries are equal when the base entry, the source path text and the hash match. Size
        /// is not compared, so entries that differ only in size are equal.
        /// </summary>
        public bool Equals(StaticResourceDatabaseEntry compare)
        {
            return compare != null
                && base.Equals(compare)
                && object.Equals(SourcePath, compare.SourcePath)
                && object.Equals(Sha1, compare.Sha1);
        }
    }
}
