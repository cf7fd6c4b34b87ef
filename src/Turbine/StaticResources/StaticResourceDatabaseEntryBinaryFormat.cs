/*
 * Serializes a StaticResourceDatabaseEntry on top of the base entry format. The base handles the
 * common fields first, then this class adds the SHA-1, source path segments, size and version. The
 * path format is SegmentedPathFormat when it is set, and otherwise comes from the serialization
 * context's services. The context must therefore supply that format on both read and write unless
 * the property is assigned. Read and write field order must match exactly.
 */
using System;
using System.IO;

using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources
{
    public class StaticResourceDatabaseEntryBinaryFormat
        : ResourceDatabaseEntryBinaryFormat<StaticResourceDatabaseEntry>
    {
        /// <summary>
        /// Gets or sets the segmented path format.
        /// </summary>
        /// <value>
        /// The segmented path format.
        /// </value>
        public IBinaryObjectFormat<SegmentedPath> SegmentedPathFormat { get; set; }

        /// <summary>
        /// Gives the base format the concrete instance it fills during a read.
        /// </summary>
        protected override ResourceDatabaseEntry CreateDatabaseEntry()
            => new StaticResourceDatabaseEntry();

        protected override void Populate(
            ISerializationContext context,
            BinaryReader reader,
            StaticResourceDatabaseEntry instance)
        {
            // Load the ResourceDatabaseEntry stuff first
            base.Populate(context, reader, instance);

            instance.Sha1 = reader.ReadString();

            // The same fallback rule is used in Write, so both sides pick the same path format.
            var pathSerializer = SegmentedPathFormat ?? context.GetRequiredService<IBinaryObjectFormat<SegmentedPath>>();

            instance.SourcePathSegments = pathSerializer.Read(context, reader);
            instance.Size = reader.ReadInt64();
            // Because Version is assigned last, the value read here is the one the entry keeps.
            instance.Version = reader.ReadUInt32();
        }

        protected override void Write(
            ISerializationContext context,
            BinaryWriter writer,
            StaticResourceDatabaseEntry instance)
        {
            // Write the common data
            base.Write(context, writer, instance);

            // Then write the specific data
            writer.Write(instance.Sha1);
            (SegmentedPathFormat ?? context.GetRequiredService<IBinaryObjectFormat<SegmentedPath>>()).Write(context, writer, instance.SourcePathSegments);
            writer.Write(instance.Size);
            // Version is written after Size to mirror the read order in Populate.
            writer.Write(instance.Version);
        }
    }
}
