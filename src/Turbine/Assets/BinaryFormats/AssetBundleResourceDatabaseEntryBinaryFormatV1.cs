/*
 * Serializes an asset bundle database entry using fixed-width integers and the string form of its
 * source path. After the fixed fields, an optional IAssetBundleEntryBinaryProvider taken from the
 * context reads or writes extra data. Read must consume the fields in exactly the order Write
 * emits them: id, version, source path, SHA-1 string, CRC, size, dependencies, groups.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Turbine.IO;
using Turbine.Resources;

namespace Turbine.Assets.BinaryFormats
{
	public class AssetBundleResourceDatabaseEntryBinaryFormatV1 : BinaryObjectFormat<AssetBundleResourceDatabaseEntry>
	{
		public override AssetBundleResourceDatabaseEntry Read(ISerializationContext context, BinaryReader reader)
		{
			var entry = new AssetBundleResourceDatabaseEntry();
			entry.ResourceId = reader.ReadString();
			entry.Version = reader.ReadUInt32();
			entry.SourcePathSegments = SegmentedPath.StringBinaryFormat.Read(context, reader);
			entry.Sha1 = reader.ReadString();
			entry.Crc = reader.ReadUInt32();
			entry.Size = reader.ReadInt64();
			// The false flag must match the one Write passes to WriteArray, because both sides
			// must encode the arrays the same way.
			entry.Dependencies = reader.ReadArray<ResourceId>(() => new ResourceId(reader.ReadString()), false);
			entry.Groups = reader.ReadArray<ResourceId>(() => new ResourceId(reader.ReadString()), false);
			
			// With a null context or no registered provider, nothing more is read. The stream then
			// lines up only if it was also written without a provider.
			var assetBundleEntryBinaryProvider = context?.GetService<IAssetBundleEntryBinaryProvider>();
			assetBundleEntryBinaryProvider?.ReadEntries(context, reader, entry);

			return entry;
		}
		public override void Write(ISerializationContext context, BinaryWriter writer, AssetBundleResourceDatabaseEntry instance)
		{
			writer.Write(instance.ResourceId.Value);
			writer.Write(instance.Version);
			SegmentedPath.StringBinaryFormat.Write(context, writer, instance.SourcePathSegments);
			writer.Write(instance.Sha1);
			writer.Write(instance.Crc);
			writer.Write(instance.Size);
			writer.WriteArray(instance.Dependencies, d => { writer.Write(d.Value); }, false);
			writer.WriteArray(instance.Groups, g => { writer.Write(g.Value); }, false);
			
			// The provider's data comes last, so reading the entry back needs an equivalent
			// provider in the reading context.
			var assetBundleEntryBinaryProvider = context?.GetService<IAssetBundleEntryBinaryProvider>();
			assetBundleEntryBinaryProvider?.WriteEntries(context, writer, instance);
		}
	}
}
