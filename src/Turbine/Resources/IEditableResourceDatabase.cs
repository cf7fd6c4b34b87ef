using System.IO;
using Turbine.IO;

namespace Turbine.Resources
{
	/// <summary>
	/// Represents an editable <see cref="IResourceDatabase"/>.
	/// </summary>
	public interface IEditableResourceDatabase : IResourceDatabase, Turbine.ComponentModel.ISealable
	{
		/// <summary>
		/// Adds the specified entry, replacing any existing entry with the same <see cref="ResourceId"/> and <see cref="ResourceDatabaseEntry"/> sub-type.
		/// </summary>
		/// <param name="entry">The entry to add.</param>
		void AddEntry(ResourceDatabaseEntry entry);

		/// <summary>
		/// Clears all the entries in this database.
		/// </summary>
		void Clear();

		/// <summary>
		/// Populates the database from the specified stream and reader.
		/// </summary>
		/// <param name="stream">The stream to load the database from.</param>
		/// <param name="reader">The reader to use when reading the database.</param>
		void PopulateFromStream(Stream stream, IObjectReader<IResourceDatabase> reader);
	}
}
