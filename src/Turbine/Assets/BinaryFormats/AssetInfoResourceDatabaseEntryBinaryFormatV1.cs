/*
 * Serializes an asset info database entry with fixed-width fields and the string path form. The
 * owning bundle id is stored only when the context lacks an IAssetBundleMetadata service.
 * Otherwise it comes from that service on read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.Assets.BinaryFormats
{
	public class AssetInfoResourceDatabaseEntryBinaryFormatV1 : BinaryObjectFormat<AssetInfoResourceDatabaseEntry>
	{
		public override AssetInfoResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
		{
			// Object initializers run in textual order, so this order must match the order of the
			// writes in Write.
			return new AssetInfoResourceDatabaseEntry()
				{
					ResourceId = reader.ReadString(),
					Version = reader.ReadUInt32(),
					SourcePathSegments = SegmentedPath.StringBinaryFormat.Read(context, reader),
					Sha1 = reader.ReadString(),
					AssetBundleId = context?.GetService<IAssetBundleMetadata>()?.ResourceId ?? reader.ReadString(),
				};
		}
		public override void Write(ISerializationContext context, BinaryWriter writer, AssetInfoResourceDatabaseEntry instance)
		{
			writer.Write(instance.ResourceId.Value);
			writer.Write(instance.Version);
			SegmentedPath.StringBinaryFormat.Write(context, writer, instance.SourcePathSegments);
			writer.Write(instance.Sha1);
			// Both sides must see the same context. If only one side has the metadata service, the
			// bundle id is skipped on one side but consumed on the other, which shifts every later
			// field.
			if(context?.GetService<IAssetBundleMetadata>() == null)
				writer.Write(instance.AssetBundleId.Value);
		}
	}
}
