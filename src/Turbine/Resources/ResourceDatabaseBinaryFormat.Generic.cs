using System;
using System.IO;
using System.Linq;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Resources
{
	/// <summary>
	/// A resource database binary format that reads into a database of type <typeparamref name="TDatabase"/>
	/// (or into the editable database the serialization context supplies). The layout is the one
	/// <see cref="ResourceDatabaseBinaryFormat"/> writes.
	/// </summary>
	public class ResourceDatabaseBinaryFormat<TDatabase, TEntry>
		: ResourceDatabaseBinaryFormat
		where TDatabase : class, IEditableResourceDatabase, new()
		where TEntry : ResourceDatabaseEntry
	{
		private readonly Func<BinaryReader, TEntry, BinaryReader> entryReaderSelector;

		/// <param name="configureServices">Services for both reading and writing; may be null.</param>
		/// <param name="configureFormat">Names the entry formats; may be null.</param>
		/// <param name="entryReaderSelector">
		/// Called after each <typeparamref name="TEntry"/> is read; returns the reader the rest of the
		/// database is read from. May be null.
		/// </param>
		public ResourceDatabaseBinaryFormat(
			FourCC header,
			int version,
			Action<IServiceCollection> configureServices,
			Action<ResourceDatabaseBinaryFormatBuilder> configureFormat,
			Func<BinaryReader, TEntry, BinaryReader> entryReaderSelector)
			: base(header, version, serviceCollection =>
			{
				configureServices?.Invoke(serviceCollection);

				var builder = new ResourceDatabaseBinaryFormatBuilder(serviceCollection);
				configureFormat?.Invoke(builder);
				builder.Apply();
			})
		{
			this.entryReaderSelector = entryReaderSelector;
		}

		public override IResourceDatabase Read(ISerializationContext context, BinaryReader reader)
		{
			Guard.Argument.IsNotNull(reader, nameof(reader));

			var header = reader.ReadInt32();
			Guard.State.IsTrue(Header == (FourCC)header, "The header of the resource database is incorrect. Got {0:X8} and expected {1:X8}", header, Header);

			var version = reader.ReadInt32();
			Guard.State.IsTrue(version == Version, "The version of the resource database being loaded is {0} but only version {1} is supported.", version, Version);

			var types = reader.ReadArray(() => Type.GetType(reader.ReadString()), UsePackedInts);
			context.GetRequiredService<IValueOwner<IBinaryTypeSerializer>>().Value = BinaryTypeSerializerFactory(types ?? Enumerable.Empty<Type>());

			var count = reader.ReadInt32();
			Guard.State.IsTrue(count >= 0, "Invalid entry count in the resource database. Got {0}.", count);

			// A database supplied by the context (PopulateFromStream) is filled in place.
			var db = context.GetService<IEditableResourceDatabase>() ?? new TDatabase();

			var format = context.GetRequiredService<IBinaryObjectFormat>();

			while (count-- > 0)
			{
				var child = format.Read(context, reader);
				Guard.State.IsNotNull(child, "Failed to read child object from binary stream. Failed at position {0}.", reader.BaseStream.CanSeek ? reader.BaseStream.Position.ToString() : "<unknown>");

				var entry = child as ResourceDatabaseEntry;
				Guard.State.IsNotNull(entry, "Failed to cast a child object of type \"{0}\" to a resource database entry while reading a resource database.", child?.GetType());

				db.AddEntry(entry);

				if (entryReaderSelector != null && entry is TEntry typedEntry)
				{
					reader = entryReaderSelector(reader, typedEntry) ?? reader;
				}
			}

			return db;
		}
	}
}
