/*
 * Adds typed lookups, required lookups and saving to a file on top of a resource database. Generic
 * lookups pass typeof(T) to the type-based GetEntry or GetEntries and then cast the result. The
 * Required variants turn a null result into a KeyNotFoundException that names the id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Turbine.IO;

namespace Turbine.Resources {
	public static class IResourceDatabaseExtensions {
		public static IEnumerable<T> GetEntries<T>(this IResourceDatabase resourceDatabase) where T : ResourceDatabaseEntry {
			Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
			// Cast<T> throws InvalidCastException during enumeration if any returned entry is not
			// a T.
			return resourceDatabase.GetEntries(typeof(T)).Cast<T>();
		}

		public static ResourceDatabaseEntry GetEntry(this IResourceDatabase resourceDatabase, ResourceId id) {
			Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
			// SingleOrDefault returns null when no entry matches the id, and throws
			// InvalidOperationException when more than one does.
			return resourceDatabase.GetEntries(id).SingleOrDefault();
		}

		public static T GetEntry<T>(this IResourceDatabase resourceDatabase, ResourceId id) where T : ResourceDatabaseEntry {
			Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
			// The as cast yields null both when nothing is found and when the entry found is not a
			// T.
			return resourceDatabase.GetEntry(typeof(T), id) as T;
		}

		public static ResourceDatabaseEntry GetRequiredEntry(this IResourceDatabase resourceDatabase, Type resourceDatabaseEntryType, ResourceId id) {
			Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
			var result = resourceDatabase.GetEntry(resourceDatabaseEntryType, id);
			if (result == null) {
				throw new KeyNotFoundException(string.Format("Failed to resolved \"{0}\" in the resource database.", id));
			}
			return result;
		}

		public static T GetRequiredEntry<T>(this IResourceDatabase resourceDatabase, ResourceId id) where T : ResourceDatabaseEntry {
			Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
			// An entry of the wrong type is reported with the same exception as a missing one,
			// because the failed cast also gives null.
			var result = resourceDatabase.GetEntry(typeof(T), id) as T;
			if (result == null) {
				throw new KeyNotFoundException(string.Format("Failed to resolved \"{0}\" in the resource database with the required type of \"{1}\".", id, typeof(T)));
			}
			return result;
		}

		/// <summary>
		/// Saves the resource database to the specified path.
		/// </summary>
		public static void Save(this IResourceDatabase resourceDatabase, string path, IObjectWriter<IResourceDatabase> writer) {
			Guard.Argument.IsNotNull(writer, "writer");
			// FileMode.Create truncates an existing file, and the stream is closed even if writing
			// throws.
			using (var fileStream = File.Open(path, FileMode.Create, FileAccess.Write)) {
				resourceDatabase.ToStream(fileStream, writer, null);
			}
		}
	}
}
