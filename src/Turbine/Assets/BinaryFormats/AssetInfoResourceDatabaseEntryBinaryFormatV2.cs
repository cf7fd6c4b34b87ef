/*
 * Serializes an asset info entry like the V1 format, but with a packed version and the segment
 * form of the source path. The bundle id is stored only when the context has no
 * IAssetBundleMetadata service; otherwise the reader takes it from that service.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.Assets.BinaryFormats
{
	public class AssetInfoResourceDatabaseEntryBinaryFormatV2 : BinaryObjectFormat<AssetInfoResourceDatabaseEntry>
	{
		public override AssetInfoResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
		{
			return new AssetInfoResourceDatabaseEntry()
				{
					ResourceId = reader.ReadString(),
					Version = reader.ReadPackedUInt32(),
					SourcePathSegments = SegmentedPath.SegmentsBinaryFormat.Read(context, reader),
					Sha1 = reader.ReadString(),
					AssetBundleId = context?.GetService<IAssetBundleMetadata>()?.ResourceId ?? reader.ReadString(),
				};
		}
		public override void Write(ISerializationContext context, BinaryWriter writer, AssetInfoResourceDatabaseEntry instance)
		{
			writer.Write(instance.ResourceId.Value);
			writer.WritePacked(instance.Version);
			SegmentedPath.SegmentsBinaryFormat.Write(context, writer, instance.SourcePathSegments);
			writer.Write(instance.Sha1);
			// This condition must match what the reader sees, or the bundle id field is written
			// without being read, or read without being written.
			if(context?.GetService<IAssetBundleMetadata>() == null)
				writer.Write(instance.AssetBundleId.Value);
		}
	}
}
