using System.IO;

using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources.BinaryFormats
{
    /// <summary>
    /// Binary format for version 1 database entry.
    /// </summary>
    public class StaticResourceDatabaseEntryBinaryFormatV1
        : BinaryObjectFormat<StaticResourceDatabaseEntry>
    {
        /// <summary>
        /// Version is read twice. The second read, the content version, overwrites the compilation
        /// version, so only the last value is kept.
        /// </summary>
        public override StaticResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
        {
            var entry = new StaticResourceDatabaseEntry();

            // This layout has no base-class fields. It reads the resource id string directly, and
            // the field order must match Write.
            entry.ResourceId = (ResourceId)reader.ReadString();
            entry.Version = reader.ReadUInt32(); // Compilation version
            entry.Sha1 = reader.ReadString();
            // Version 1 stores the path as a single string, not as segments.
            entry.SourcePathSegments = SegmentedPath.StringBinaryFormat.Read(context, reader);
            entry.Size = reader.ReadInt64();
            entry.Version = reader.ReadUInt32(); // Content version

            return entry;
        }

        /// <summary>
        /// When implemented in a derived class, writes the specified instance using the specified writer.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="instance">The instance.</param>
        public override void Write(ISerializationContext context, BinaryWriter writer, StaticResourceDatabaseEntry instance)
        {
            // Write puts out the same Version value in both version slots.
            writer.Write(instance.ResourceId.Value);
            writer.Write(instance.Version); // Compilation version
            writer.Write(instance.Sha1);
            (SegmentedPath.StringBinaryFormat).Write(context, writer, instance.SourcePathSegments);
            writer.Write(instance.Size);
            writer.Write(instance.Version); // Content version
        }
    }
}
