/*
 * Reads and writes a StaticResourceDatabaseEntry as a resource id string, a packed compilation
 * version, a SHA-1 string, the source path segments and a packed size. Read must consume fields in
 * the same order Write emits them. No trailing version field follows the size.
 */
using System.IO;

using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources.BinaryFormats
{
    public class StaticResourceDatabaseEntryBinaryFormatV2
        : BinaryObjectFormat<StaticResourceDatabaseEntry>
    {
        public override StaticResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
        {
            // The object initializer assigns members in source order, so the reads run in the same
            // sequence Write uses.
            return new StaticResourceDatabaseEntry()
            {
                ResourceId = (ResourceId)reader.ReadString(),
                Version = reader.ReadPackedUInt32(),  // Compilation version
                Sha1 = reader.ReadString(),
                SourcePathSegments = SegmentedPath.SegmentsBinaryFormat.Read(context, reader),
                Size = reader.ReadPackedInt64()
            };
        }

        public override void Write(ISerializationContext context, BinaryWriter writer, StaticResourceDatabaseEntry instance)
        {
            writer.Write(instance.ResourceId.Value);
            writer.WritePacked(instance.Version); // Compilation version
            writer.Write(instance.Sha1);
            (SegmentedPath.SegmentsBinaryFormat).Write(context, writer, instance.SourcePathSegments);
            // Size is written packed, so Read must use ReadPackedInt64 to stay in step.
            writer.WritePacked(instance.Size);
        }
    }
}
