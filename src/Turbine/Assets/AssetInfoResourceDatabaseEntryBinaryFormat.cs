/*
 * Serializes an asset entry after the base asset fields. When the context supplies an
 * IAssetBundleMetadata service, the bundle id is left out of the stream and taken from that
 * service's ResourceId on read; otherwise it is written as a string. Reader and writer must agree
 * on whether that service is present, or the stream goes out of step.
 */
using System.IO;
using Turbine.IO;

namespace Turbine.Assets {
    public class AssetInfoResourceDatabaseEntryBinaryFormat : AssetResourceDatabaseEntryBinaryFormat<AssetInfoResourceDatabaseEntry> {

        protected override Resources.ResourceDatabaseEntry CreateDatabaseEntry() {
            return new AssetInfoResourceDatabaseEntry();
        }

        protected override void Populate(ISerializationContext context, BinaryReader reader, AssetInfoResourceDatabaseEntry instance) {
            base.Populate(context, reader, instance);
            var assetBundleMetadata = context?.GetService<IAssetBundleMetadata>();
            instance.AssetBundleId = assetBundleMetadata != null ? assetBundleMetadata.ResourceId : new Resources.ResourceId(reader.ReadString());
        }

        protected override void Write(ISerializationContext context, BinaryWriter writer, AssetInfoResourceDatabaseEntry instance) {
            base.Write(context, writer, instance);
            if(context?.GetService<IAssetBundleMetadata>() == null)
                writer.Write(instance.AssetBundleId.Value);
        }
    }
}
