using System;
using System.IO;

using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources
{
    /// <summary>
    /// A binary reader for <see cref="StaticResourceDatabaseGroupEntry" /> instances.
    /// </summary>
    public class StaticResourceDatabaseGroupEntryBinaryFormat
        : ResourceDatabaseEntryBinaryFormat<StaticResourceDatabaseGroupEntry>
    {
        /// <summary>
        /// Creates the database entry instance.
        /// </summary>
        /// <returns></returns>
        protected override ResourceDatabaseEntry CreateDatabaseEntry()
            => new StaticResourceDatabaseGroupEntry();

        /// <summary>
        /// Populates the specified instance with the found data.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="reader">The reader.</param>
        protected override void Populate(
            ISerializationContext context,
            BinaryReader reader,
            StaticResourceDatabaseGroupEntry instance)
        {
            // First perform the common load
            base.Populate(context, reader, instance);

            // The files, the packed priority and then the type name must stay in the same order as
            // Write.
            instance.Files = reader.ReadArray(reader.ReadString);
            instance.Priority = reader.ReadPackedInt32();

            var groupName = reader.ReadString();
            // An empty name becomes a null GroupType. Type.GetType returns null when it cannot
            // resolve the name, so an unknown type also loads as null rather than failing.
            instance.GroupType = string.IsNullOrEmpty(groupName) ? null : Type.GetType(groupName);
        }

        /// <summary>
        /// Writes the specified database entry to the writer.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="instance">The instance.</param>
        protected override void Write(
            ISerializationContext context,
            BinaryWriter writer,
            StaticResourceDatabaseGroupEntry instance)
        {
            // First perform the common write
            base.Write(context, writer, instance);

            // Write the files
            writer.WriteArray(instance.Files, writer.Write);
            // Priority is packed, so small values take fewer bytes than a fixed 32-bit write.
            writer.WritePacked(instance.Priority);

            // A null GroupType is written as an empty string, which Populate reads back as null.
            var groupTypeName = instance.GroupType != null ? instance.GroupType.GetQualifiedNameAndAssemblyName() : string.Empty;
            writer.Write(groupTypeName);
        }
    }
}
