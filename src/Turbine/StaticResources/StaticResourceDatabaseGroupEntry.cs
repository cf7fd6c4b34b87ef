using System;

using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources
{
    /// <summary>
    /// Defines a <see cref="StaticResourceGroup" /> contained within a
    /// <see cref="StaticResourceDatabase" />
    /// </summary>
    public class StaticResourceDatabaseGroupEntry
        : ResourceDatabaseEntry,
        IEquatable<StaticResourceDatabaseGroupEntry>
    {
        /// <summary>
        /// The fields have no change notification. Setting a property just assigns the field.
        /// </summary>
        private Type groupType;

        private string[] orderedFiles;

        private int priority;

        /// <summary>
        /// Gets or sets the type of the group.
        /// </summary>
        /// <value>
        /// The type of the group.
        /// </value>
        public Type GroupType
        {
            get
            {
                return groupType;
            }
            set
            {
                groupType = value;
            }
        }

        /// <summary>
        /// Gets or sets the files which are associated with this group.
        /// </summary>
        /// <value>
        /// The files.
        /// </value>
        public string[] Files
        {
            get
            {
                return orderedFiles;
            }
            set
            {
                orderedFiles = value;
            }
        }

        /// <summary>
        /// Priority is stored packed in the binary group format and defaults to 0 in the
        /// constructor.
        /// </summary>
        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticResourceDatabaseGroupEntry"/> class.
        /// </summary>
        public StaticResourceDatabaseGroupEntry()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticResourceDatabaseGroupEntry"/> class.
        /// </summary>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="groupType">Type of the group.</param>
        /// <param name="files">The files.</param>
        /// <param name="priority">The priority.</param>
        public StaticResourceDatabaseGroupEntry(ResourceId resourceId, Type groupType, string[] files, int priority = 0)
            : base(resourceId, 0)
        {
            // Group entries are always created with base version 0.
            GroupType = groupType;
            Files = files;
            Priority = priority;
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
            return Equals(obj as StaticResourceDatabaseGroupEntry);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Files goes into the hash as an array reference, so two separate arrays with the same
            // contents usually hash differently.
            return HashUtils.Generate(base.GetHashCode(), GroupType, Files, Priority);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Files is formatted as the array object, not as its elements.
            return string.Format("{0}, GroupType {1}, Group {2}, Priority {3}", base.ToString(), GroupType, Files, Priority);
        }

        /// <summary>
        /// Files is compared by reference with object.Equals, so a group read back from disk is not
        /// equal to the original unless it holds the same array instance.
        /// </summary>
        public bool Equals(StaticResourceDatabaseGroupEntry compare)
        {
            return compare != null
                && base.Equals(compare)
                && object.Equals(GroupType, compare.GroupType)
                && object.Equals(Files, compare.Files)
                && object.Equals(Priority, compare.Priority);
        }
    }
}
