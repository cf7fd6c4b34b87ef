/*
 * Reads and writes a whole resource database as a binary stream. The stream holds a FourCC header
 * and an int version, then the list of entry types as assembly-qualified names, then an entry
 * count, then each entry written through the context's IBinaryObjectFormat. Before any entry is
 * handled, a type serializer built from the type list is placed in the context's
 * IValueOwner<IBinaryTypeSerializer>, so both directions share the same type table. Reading fills
 * the ResourceDatabase the context supplies, or else a new one, and publishes it through
 * ValueOwner<ResourceDatabase> for the services that ResourceDatabase.FromStream registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Resources
{
	public class ResourceDatabaseBinaryFormat 
		: BinaryObjectFormat<IResourceDatabase>
	{
		public static FourCC DefaultHeader = new FourCC("RSDB");
		public static int DefaultVersion = 1;

		public FourCC Header { get; } = DefaultHeader;

		public int Version { get; } = DefaultVersion;

		/// <summary>
		/// Passed to ReadArray and WriteArray for the type list, so a reader must use the same
		/// setting as the writer of the stream.
		/// </summary>
		public bool UsePackedInts { get; set; } = true;

		/// <summary>
		/// Builds the type serializer from the type list on both read and write;
		/// CreateUnpackedBinaryTypeSerializer is the alternative.
		/// </summary>
		public Func<IEnumerable<Type>, IBinaryTypeSerializer> BinaryTypeSerializerFactory { get; set; } = CreateBinaryTypeSerializer;

		/// <summary>
		/// A single action configures both the reader and the writer services.
		/// </summary>
		public ResourceDatabaseBinaryFormat(Action<IServiceCollection> configureServices = null)
			: this(DefaultHeader, DefaultVersion, configureServices, configureServices)
		{
		}

		public ResourceDatabaseBinaryFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
			: this(DefaultHeader, DefaultVersion, configureReaderServices, configureWriterServices)
		{
		}

		public ResourceDatabaseBinaryFormat(FourCC header, int version, Action<IServiceCollection> configureServices = null)
			: this(header, version, configureServices, configureServices)
		{
		}

		public ResourceDatabaseBinaryFormat(FourCC header, int version, Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
			: base(configureReaderServices, configureWriterServices, Encoding.ASCII)
		{
			// These override the property defaults, so a stream can be read only by a format
			// constructed with the same header and version pair.
			Header = header;
			Version = version;
		}

		protected virtual ResourceDatabase CreateResourceDatabase()
		{
			return new ResourceDatabase();
		}

		public static IBinaryTypeSerializer CreateBinaryTypeSerializer(IEnumerable<Type> types)
		{
			return new BinaryTypeLookupSerializer(types);
		}

		public static IBinaryTypeSerializer CreateUnpackedBinaryTypeSerializer(IEnumerable<Type> types)
		{
			return new BinaryUnpackedTypeLookupSerializer(types);
		}

		public override IResourceDatabase Read(ISerializationContext context, BinaryReader reader)
		{
			Guard.Argument.IsNotNull(reader, nameof(reader));

			var header = reader.ReadInt32();
			// The header is stored as an int and compared as a FourCC.
			Guard.State.IsTrue(Header == (FourCC)header, "The header of the resource database is incorrect. Got {0:X8} and expected {1:X8}", header, Header);

			var version = reader.ReadInt32();
			// Only an exact match passes, e.g. a version 2 stream is rejected by a format whose
			// Version is 1.
			Guard.State.IsTrue(version == Version, "The version of the resource database being loaded is {0} but only version {1} is supported.", version, Version);

			// Type.GetType resolves each name that Write stored.
			var types = reader.ReadArray(() => Type.GetType(reader.ReadString()), UsePackedInts);

			var serializer = BinaryTypeSerializerFactory(types ?? Enumerable.Empty<Type>());
			context.GetRequiredService<IValueOwner<IBinaryTypeSerializer>>().Value = serializer;

			var count = reader.ReadInt32();
			// Zero is allowed and yields an empty database; negative counts are rejected.
			Guard.State.IsTrue(count >= 0, "Invalid entry count in the resource database. Got {0}.", count);

			// PopulateFromStream makes this resolve to the existing database; FromStream's owner
			// is still empty here, so a new database is created.
			var db = context != null ? context.GetService<ResourceDatabase>() : null;
			if (db == null)
			{
				db = CreateResourceDatabase();
			}

			var dbValueOwner = context.GetService<ValueOwner<ResourceDatabase>>();
			if (dbValueOwner != null)
			{
				dbValueOwner.Value = db;
			}

			var format = context.GetRequiredService<IBinaryObjectFormat>();

			// The post-decrement runs the body exactly count times, e.g. count 3 reads three
			// entries.
			while (count-- > 0)
			{
				var child = format.Read(context, reader);
				Guard.State.IsNotNull(child, "Failed to read child object from binary stream. Failed at position {0}.", reader.BaseStream.CanSeek ? reader.BaseStream.Position.ToString() : "<unknown>");

				var entry = child as ResourceDatabaseEntry;
				Guard.State.IsNotNull(entry, "Failed to cast a child object of type \"{0}\" to a resource database entry while reading a resource database.", child?.GetType());

				// AddEntry throws on a duplicate id within a table, which aborts the read.
				db.AddEntry(entry);
			}

			return db;
		}

		public override void Write(ISerializationContext context, BinaryWriter writer, IResourceDatabase instance)
		{
			Guard.Argument.IsNotNull(writer, nameof(writer));
			Guard.Argument.IsNotNull(instance, nameof(instance));

			var db = instance as IResourceDatabase;
			Guard.State.IsNotNull(db, "The instance object provided is not an IResourceDatabase. Got a {0}.", instance.GetType());

			writer.Write((int)Header);
			writer.Write(Version);

			var enumerable = db.GetEntries();

			// An optional filter may drop entries before anything about them is written.
			var entryFilter = context?.GetService<IResourceDatabaseEntryFilter>();
			if (entryFilter != null)
			{
				enumerable = entryFilter.FilterEntries(context, enumerable);
			}


			// The filtered sequence is enumerated again for the types, the count and the entries,
			// so it must yield the same entries each time for the count to match what follows.
			var serializer = BinaryTypeSerializerFactory(enumerable.Select(e => e.GetType()));
			context.GetRequiredService<IValueOwner<IBinaryTypeSerializer>>().Value = serializer;

			// Names come from GetQualifiedNameAndAssemblyName so that Read can resolve them with
			// Type.GetType.
			writer.WriteArray(serializer.TypeList, t => writer.Write(t.GetQualifiedNameAndAssemblyName()), UsePackedInts);

			var format = context.GetRequiredService<IBinaryObjectFormat>();

			writer.Write(enumerable.Count());

			foreach (var child in enumerable)
			{
				format.Write(context, writer, child);
			}
		}
	}
}
