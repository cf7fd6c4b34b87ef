using System;
using System.Collections.Generic;
using System.IO;
using Turbine.IO;

namespace Turbine.Resources
{
	/// <summary>
	/// Represents a resource database whose fitted for fast queries.
	/// </summary>
	public interface IResourceDatabase
	{
		/// <summary>
		/// Gets the number of resources.
		/// </summary>
		int EntryCount { get; }

		/// <summary>
		/// Gets the number of resource database entry types.
		/// </summary>
		int TypeCount { get; }

		/// <summary>
		/// Gets the types of the resource database entries that are present.
		/// </summary>
		IEnumerable<Type> Types { get; }

		/// <summary>
		/// Gets all entries in this database.
		/// </summary>
		/// <returns>An enumerable of resource database entries.</returns>
		IEnumerable<ResourceDatabaseEntry> GetEntries();

		/// <summary>
		/// Gets all entries in this database that match the specified resource ID.
		/// </summary>
		/// <param name="id">The resource ID of the entries to retrieve.</param>
		/// <returns>An enumerable of resource database entries that match the specified resource ID.</returns>
		IEnumerable<ResourceDatabaseEntry> GetEntries(ResourceId id);

		/// <summary>
		/// Gets all entries in this database that match the specified type.
		/// </summary>
		/// <param name="resourceDatabaseEntryType">The type of resource database entries to retrieve.</param>
		/// <returns>An enumerable of resource database entries with sub-types of the specified type.</returns>
		IEnumerable<ResourceDatabaseEntry> GetEntries(Type resourceDatabaseEntryType);

		/// <summary>
		/// Gets the first entry that match the specified type and resource ID.
		/// </summary>
		/// <param name="resourceDatabaseEntryType">The type of resource database entry to retrieve.</param>
		/// <param name="id">The resource ID of the entry to retrieve.</param>
		/// <returns>The first resource database entry that matches the specified resource ID and a sub-type of the specified type.</returns>
		ResourceDatabaseEntry GetEntry(Type resourceDatabaseEntryType, ResourceId id);

		/// <summary>
		/// Saves the database to a stream.
		/// </summary>
		/// <param name="stream">The stream to save the database to.</param>
		/// <param name="writer">The writer to use when writing the database.</param>
		/// <param name="options">Options saving the database.</param>
		void ToStream(Stream stream, IObjectWriter<IResourceDatabase> writer, ResourceDatabaseFormatOptions options = null);
	}
}
