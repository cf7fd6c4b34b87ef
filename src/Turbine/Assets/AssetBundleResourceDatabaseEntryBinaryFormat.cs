/*
 * Reads and writes an asset bundle entry in a binary stream. After the base asset fields come the
 * CRC as UInt32 and the size as Int64. Dependencies and then groups follow, each as an Int32 count
 * and then that many id strings. An optional IAssetBundleEntryBinaryProvider from the
 * serialization context adds its own data after the groups on write and consumes it on read, so
 * both sides need the same provider. Populate and Write must keep the same field order.
 */
using System;
using System.IO;
using System.Linq;
using Turbine.Collections;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.Assets {
    public class AssetBundleResourceDatabaseEntryBinaryFormat : AssetResourceDatabaseEntryBinaryFormat<AssetBundleResourceDatabaseEntry> {
        
        public bool PackArrayLengths { get; set; }

        protected override Resources.ResourceDatabaseEntry CreateDatabaseEntry() {
            return new AssetBundleResourceDatabaseEntry();
        }

        protected override void Populate(ISerializationContext context, BinaryReader reader, AssetBundleResourceDatabaseEntry instance) {
            base.Populate(context, reader, instance);
            instance.Crc = reader.ReadUInt32();
            instance.Size = reader.ReadInt64();
            var dependencyLength = reader.ReadInt32();
            // A count of 0 becomes null, not an empty list. Write emits 0 for both null and empty,
            // so an empty list reads back as null. Example: count 2 followed by "a" and "b" yields
            // a two-item list.
            instance.Dependencies = dependencyLength == 0 ? null : Enumerable.Range(0, dependencyLength).Select(_ => new ResourceId(reader.ReadString())).ToList();
            var groupLength = reader.ReadInt32();
            instance.Groups = groupLength == 0 ? null : Enumerable.Range(0, groupLength).Select(_ => new ResourceId(reader.ReadString())).ToList();

            // A null context, or a context without the service, skips the extra entry data.
            var entryProvider = context?.GetService<IAssetBundleEntryBinaryProvider>();
            entryProvider?.ReadEntries(context, reader, instance);
        }

        protected override void Write(ISerializationContext context, BinaryWriter writer, AssetBundleResourceDatabaseEntry instance) {
            base.Write(context, writer, instance);
            writer.Write(instance.Crc);
            writer.Write(instance.Size);
            // Null is written as count 0 so the reader knows no id strings follow.
            writer.Write(instance.Dependencies?.Count ?? 0);
            if(instance.Dependencies != null) {
                foreach(var dependency in instance.Dependencies)
                    writer.Write(dependency.Value);
            }
            writer.Write(instance.Groups?.Count ?? 0);
            if(instance.Groups != null) {
                foreach(var group in instance.Groups)
                    writer.Write(group.Value);
            }

            var entryProvider = context?.GetService<IAssetBundleEntryBinaryProvider>();
            entryProvider?.WriteEntries(context, writer, instance);
        }
    }
}
