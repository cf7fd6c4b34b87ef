/*
 * Serializes the same entry fields as the V1 format in the same order. The version and size are
 * packed integers, the source path uses the segment form, and the array helpers receive true.
 * Streams from one version are therefore not laid out like the other. An optional
 * IAssetBundleEntryBinaryProvider from the context still handles data after the fixed fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.Assets.BinaryFormats
{
	public class AssetBundleResourceDatabaseEntryBinaryFormatV2 : BinaryObjectFormat<AssetBundleResourceDatabaseEntry>
	{
		public override AssetBundleResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
		{
			var entry = new AssetBundleResourceDatabaseEntry();
			entry.ResourceId = reader.ReadString();
			// ReadPackedUInt32 and ReadPackedInt64 pair with the WritePacked calls in Write. The
			// CRC stays a plain ReadUInt32/Write pair.
			entry.Version = reader.ReadPackedUInt32();
			entry.SourcePathSegments = SegmentedPath.SegmentsBinaryFormat.Read(context, reader);
			entry.Sha1 = reader.ReadString();
			entry.Crc = reader.ReadUInt32();
			entry.Size = reader.ReadPackedInt64();
			// The true flag must agree with WriteArray in Write for both the dependencies and the
			// groups arrays.
			entry.Dependencies = reader.ReadArray<ResourceId>(() => new ResourceId(reader.ReadString()), true);
			entry.Groups = reader.ReadArray<ResourceId>(() => new ResourceId(reader.ReadString()), true);
			
			// A provider missing from the context skips any extra data, so the writing and reading
			// contexts must agree.
			var assetBundleEntryBinaryProvider = context?.GetService<IAssetBundleEntryBinaryProvider>();
			assetBundleEntryBinaryProvider?.ReadEntries(context, reader, entry);

			return entry;
		}
		public override void Write(ISerializationContext context, BinaryWriter writer, AssetBundleResourceDatabaseEntry instance)
		{
			writer.Write(instance.ResourceId.Value);
			writer.WritePacked(instance.Version);
			SegmentedPath.SegmentsBinaryFormat.Write(context, writer, instance.SourcePathSegments);
			writer.Write(instance.Sha1);
			writer.Write(instance.Crc);
			writer.WritePacked(instance.Size);
			writer.WriteArray(instance.Dependencies, d => { writer.Write(d.Value); }, true);
			writer.WriteArray(instance.Groups, g => { writer.Write(g.Value); }, true);
			
			var assetBundleEntryBinaryProvider = context?.GetService<IAssetBundleEntryBinaryProvider>();
			assetBundleEntryBinaryProvider?.WriteEntries(context, writer, instance);
		}
	}
}
