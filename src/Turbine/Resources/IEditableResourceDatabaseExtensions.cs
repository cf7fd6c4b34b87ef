/*
 * Copies resource entries into an editable database, either from another database or from any
 * sequence of entries. It can also fill the database from a file or a byte array. In both of those
 * cases it wraps the source in a stream and passes that stream and the reader to
 * PopulateFromStream.
 */
using System.Collections.Generic;
using System.IO;
using Turbine.IO;

namespace Turbine.Resources {
	public static class IEditableResourceDatabaseExtensions {
		public static void AddEntries(this IEditableResourceDatabase editableResourceDatabase, IResourceDatabase sourceDatabase, bool ignoreDuplicates = false) {
			Guard.Argument.IsNotNull(editableResourceDatabase, "editableResourceDatabase");
			editableResourceDatabase.AddEntries(sourceDatabase.GetEntries(), ignoreDuplicates);
		}

		public static void AddEntries(this IEditableResourceDatabase editableResourceDatabase, IEnumerable<ResourceDatabaseEntry> entries, bool ignoreDuplicates = false) {
			Guard.Argument.IsNotNull(editableResourceDatabase, "editableResourceDatabase");

			foreach (var entry in entries) {
				// With ignoreDuplicates set, an entry is skipped when the target already holds an
				// entry with the same runtime type and ResourceId. Otherwise every entry goes to
				// AddEntry, and the database decides what happens on a duplicate.
				if (ignoreDuplicates && editableResourceDatabase.GetEntry(entry.GetType(), entry.ResourceId) != null) {
					continue;
				}

				editableResourceDatabase.AddEntry(entry);
			}
		}

		public static void PopulateFromFile(this IEditableResourceDatabase editableResourceDatabase, string path, IObjectReader<IResourceDatabase> reader) {
			// The file is opened read-only but allows other readers, and it is closed whether
			// population returns or throws.
			using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				editableResourceDatabase.PopulateFromStream(file, reader);
			}
		}

		public static void PopulateFromBytes(this IEditableResourceDatabase editableResourceDatabase, byte[] bytes, IObjectReader<IResourceDatabase> reader) {
			using (var stream = new MemoryStream(bytes)) {
				editableResourceDatabase.PopulateFromStream(stream, reader);
			}
		}
	}
}
