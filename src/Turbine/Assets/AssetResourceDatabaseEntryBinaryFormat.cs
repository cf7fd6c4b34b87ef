/*
 * Shared binary layout for asset entries. After the base resource entry fields it writes the
 * source path segments and then the SHA-1 string, and reads them back in the same order. The
 * SegmentedPath format comes from the SegmentedPathFormat property when that is set, and otherwise
 * from a required service in the context. Subclasses call these overrides first and add their own
 * fields after.
 */
using System.IO;
using Turbine.IO;

namespace Turbine.Assets {
    public abstract class AssetResourceDatabaseEntryBinaryFormat<T> : Resources.ResourceDatabaseEntryBinaryFormat<T> where T : AssetResourceDatabaseEntry, new() {

        public Turbine.IO.IBinaryObjectFormat<Turbine.IO.SegmentedPath> SegmentedPathFormat { get; set; }

        protected override void Populate(ISerializationContext context, BinaryReader reader, T instance) {
            base.Populate(context, reader, instance);
            var segmentedPathFormat = SegmentedPathFormat ?? context.GetRequiredService<IBinaryObjectFormat<SegmentedPath>>();
            instance.SourcePathSegments = segmentedPathFormat.Read(context, reader);
            instance.Sha1 = reader.ReadString();
        }

        protected override void Write(ISerializationContext context, BinaryWriter writer, T instance) {
            base.Write(context, writer, instance);

            var segmentedPathFormat = SegmentedPathFormat ?? context.GetRequiredService<IBinaryObjectFormat<SegmentedPath>>();
            segmentedPathFormat.Write(context, writer, instance.SourcePathSegments);
            // BinaryWriter.Write(string) throws on null, so Sha1 must be set before an entry is
            // written.
            writer.Write(instance.Sha1);
        }
    }
}
