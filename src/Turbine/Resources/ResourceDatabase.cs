/*
 * Holds resource entries in one table per entry type, and each table is keyed by ResourceId. It
 * also moves the whole set to and from streams through pluggable readers and writers. AddEntry
 * picks the table for an entry's runtime type, following a SurrogateForAttribute to its target
 * type, and caches that choice; the query methods only read the tables. ToStream hands this
 * instance to the writer inside a serialization context. FromStream and PopulateFromStream instead
 * hand the reader a ValueOwner whose Value the reader fills or reuses, so the registered database
 * services resolve to the database being built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.Logging;

namespace Turbine.Resources
{
	public sealed class ResourceDatabase 
		: SealableObject
		, IResourceDatabase
		, IEditableResourceDatabase
	{
		/// <summary>
		/// Entry table for one database type; ResourceId's case-insensitive equality makes ids such
		/// as "Foo" and "foo" the same key.
		/// </summary>
		private class DatabaseTable : Dictionary<ResourceId, ResourceDatabaseEntry>
		{
			public DatabaseTable()
				: base(InitialDatabaseTableSize)
			{
				
			}
		}	//	DatabaseTable

		public const int InitialDatabaseTableSize = 256;

		private readonly ILogger Logger;

		/// <summary>
		/// Maps each table type (an entry type, or the target of its surrogate) to its table; Clear
		/// empties this map but leaves targetTypeLookup, whose mappings depend only on types.
		/// </summary>
		private Dictionary<Type, DatabaseTable> tables = new Dictionary<Type, DatabaseTable>();
		/// <summary>
		/// Caches runtime entry type to table type, so the attribute lookup in AddEntry runs once
		/// per type.
		/// </summary>
		private IDictionary<Type, Type> targetTypeLookup = new Dictionary<Type, Type>();

		public ResourceDatabase(ILogManager logManager = null)
		{
			Logger = logManager.EnsureInstance().GetLogger<ResourceDatabase>();
		}

		/// <summary>
		/// Logs one line per table followed by one indented line per entry, all as a single debug
		/// message.
		/// </summary>
		public void DumpDatabase()
		{
			var sb = new StringBuilder();
			sb.AppendLine("Database Contents");

			foreach (var kvp in tables)
			{
				sb.AppendFormat("  Table: {0}\n", kvp.Key.ToString());

				foreach (var e in kvp.Value.Values)
				{
					sb.AppendFormat("    {0}\n",e.ToString());
				}
			}

			Logger.Debug(sb.ToString());
		}

		public int EntryCount
		{
			get
			{
				// Computed on each call by summing every table's count.
				return tables.Sum(t => t.Value.Count);
			}
		}

		public int TypeCount
		{
			get { return tables.Count; }
		}

		public System.Collections.Generic.IEnumerable<System.Type> Types
		{
			get { return tables.Keys; }
		}

		public System.Collections.Generic.IEnumerable<ResourceDatabaseEntry> GetEntries()
		{
			// Flattens all tables in dictionary order; LINQ evaluates lazily, so the sequence
			// reflects the tables at the time it is enumerated.
			return tables.SelectMany(t => t.Value).Select(e => e.Value);
		}

		public System.Collections.Generic.IEnumerable<ResourceDatabaseEntry> GetEntries(ResourceId id)
		{
			// Looks the id up in every table, so the result holds at most one entry per table,
			// e.g. two entries when two entry types share the id.
			return tables.SelectMany(t =>
			{
				ResourceDatabaseEntry entry;
				return t.Value.TryGetValue(id, out entry) ? Enumerable.Repeat(entry, 1) : Enumerable.Empty<ResourceDatabaseEntry>();
			});
		}

		public IEnumerable<T> GetEntries<T>() where T : ResourceDatabaseEntry
		{
			DatabaseTable table;
			if (tables.TryGetValue(typeof (T), out table))
			{
				// Returns only entries in the table for exactly T that are instances of T;
				// surrogate entries stored under T are skipped unless they derive from T.
				return table.Values.OfType<T>();
			}

			return Enumerable.Empty<T>();
		}

		public IEnumerable<ResourceDatabaseEntry> GetEntries(Type resourceDatabaseEntryType)
		{
			DatabaseTable table;
			if (!tables.TryGetValue(resourceDatabaseEntryType, out table))
			{
				return Enumerable.Empty<ResourceDatabaseEntry>();
			}

			// Unlike GetEntries<T>, returns the table's values unfiltered, so surrogate entries
			// stored under this type are included.
			return table.Values;
		}

		public ResourceDatabaseEntry GetEntry(Type resourceDatabaseEntryType, ResourceId id)
		{
			DatabaseTable table;
			if (!tables.TryGetValue(resourceDatabaseEntryType, out table))
			{
				return null;
			}

			ResourceDatabaseEntry entry;
			// TryGetValue leaves entry null when the id is absent, so null comes back both for a
			// missing table and for a missing id.
			table.TryGetValue(id, out entry);
			return entry;
		}

		public void Clear()
		{
			VerifyAccess();

			tables.Clear();
		}

		public void AddEntry(ResourceDatabaseEntry entry)
		{
			VerifyAccess();

			Guard.Argument.IsNotNull(entry, nameof(entry));
			// Rejects entries whose id is null or empty before they can become a dictionary key.
			Guard.Argument.IsTrue(entry.ResourceId.IsValid, nameof(entry), "Entry ({0}) has an invalid database id.", entry.GetType());

			var entryType = entry.GetType();
			Type dbType;

			if (!targetTypeLookup.TryGetValue(entryType, out dbType))
			{
				// Inherited attributes count; with none, the entry's own type names its table.
				var surrogateFor = entry.GetType()
					.GetCustomAttributes(typeof(ComponentModel.SurrogateForAttribute), true)
					.FirstOrDefault() as ComponentModel.SurrogateForAttribute;

				dbType = surrogateFor == null ? entryType : surrogateFor.TargetType;
				targetTypeLookup.Add(entryType, dbType);
			}

			DatabaseTable table;
			if (!tables.TryGetValue(dbType, out table))
			{
				table = new DatabaseTable();

				tables.Add(dbType, table);
			}

			try
			{
				// Dictionary.Add throws ArgumentException on an existing key, and that is rethrown
				// as an Exception naming the id, e.g. adding "foo" after "Foo" to the same table
				// fails.
				table.Add(entry.ResourceId, entry);
			}
			catch (ArgumentException)
			{
				throw new Exception(string.Format("Duplicate Database Entry Id [{0}]", entry.ResourceId));
			}
		}

		public void ToStream(Stream stream, IO.IObjectWriter<IResourceDatabase> writer, ResourceDatabaseFormatOptions options = null)
		{
			Guard.Argument.IsNotNull(stream, nameof(stream));
			Guard.Argument.IsNotNull(writer, nameof(writer));

			try
			{
				// The writer can resolve this database as IResourceDatabase or
				// IEditableResourceDatabase, and the options only when some were given.
				var ctx = IO.SerializationContext.Build(sc =>
				{
					sc.AddSingleton<IResourceDatabase>(this);
					sc.AddSingleton<IEditableResourceDatabase>(this);

					if (options != null)
					{
						sc.AddSingleton(options);
					}
				});

				writer.Write(ctx, stream, this);
			}
			catch (Exception e)
			{
				// Logs the writer's type together with the exception, then rethrows it unchanged.
				Logger.Error(@"Failed to write resource database to the provided stream with the format ""{0}"":" + "\n\n{1}", writer.GetType(), e);
				throw;
			}
		}

		public static IResourceDatabase FromFile(string path, IO.IObjectReader<IResourceDatabase> reader)
		{
			// The file is opened read-only with read sharing and closed once FromStream returns,
			// so the reader must finish with the stream inside the call.
			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return FromStream(fs, reader);
			}
		}

		public static IResourceDatabase FromBytes(byte[] bytes, IO.IObjectReader<IResourceDatabase> reader)
		{
			using (var ms = new MemoryStream(bytes))
			{
				return FromStream(ms, reader);
			}
		}

		public static IResourceDatabase FromStream(Stream stream, IO.IObjectReader<IResourceDatabase> reader)
		{
			Guard.Argument.IsNotNull(stream, "stream");
			Guard.Argument.IsNotNull(reader, "reader");

			// Starts empty; the transient registrations read Value each time they are resolved, so
			// they yield null until the reader stores the database it creates, as
			// ResourceDatabaseBinaryFormat.Read does.
			var valueProvider = new ComponentModel.ValueOwner<ResourceDatabase>();

			var ctx = IO.SerializationContext.Build(sc =>
			{
				sc.AddSingleton(valueProvider);

				sc.AddTransient<IResourceDatabase>(sp => valueProvider.Value);
				sc.AddTransient<IEditableResourceDatabase>(sp => valueProvider.Value);
				sc.AddTransient(sp => valueProvider.Value);
			});
			
			return reader.Read(ctx, stream);
		}

		public void PopulateFromStream(Stream stream, IO.IObjectReader<IResourceDatabase> reader)
		{
			Guard.Argument.IsNotNull(stream, "stream");
			Guard.Argument.IsNotNull(reader, "reader");

			try
			{
				var valueProvider = new ComponentModel.ValueOwner<ResourceDatabase>();
				// Pre-setting Value makes the reader's lookup of ResourceDatabase return this
				// instance, so read entries are added here next to any already present, and a
				// duplicate id throws from AddEntry.
				valueProvider.Value = this;

				var ctx = IO.SerializationContext.Build(sc =>
				{
					sc.AddSingleton(valueProvider);

					sc.AddTransient<IResourceDatabase>(sp => valueProvider.Value);
					sc.AddTransient<IEditableResourceDatabase>(sp => valueProvider.Value);
					sc.AddTransient(sp => valueProvider.Value);
				});

				reader.Read(ctx, stream);
			}
			catch (Exception e)
			{
				Logger.Error("An exception occured while deserializing the resource database:\n\n{0}\n", e);
				throw;
			}
		}
	}
}
