/*
 * Wraps a single ResourceDatabase and forwards each member of IEditableResourceDatabase to it. The
 * static resource binary formats can therefore read into and write out this type, while entry
 * storage, type tracking and sealing all stay in the inner database.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Turbine.IO;
using Turbine.Resources;

namespace Turbine.StaticResources
{
    /// <summary>
    /// The database of static resources (game data files and their groups), read and written by
    /// <see cref="StaticResourceBinaryFormats" />. Entries are kept in a <see cref="ResourceDatabase" />.
    /// </summary>
    public class StaticResourceDatabase
        : IEditableResourceDatabase
    {
        /// <summary>
        /// The only state. It is never reassigned, so Clear, Seal and PopulateFromStream all act on
        /// this same inner database.
        /// </summary>
        private readonly ResourceDatabase database = new ResourceDatabase();

        public int EntryCount => database.EntryCount;

        public int TypeCount => database.TypeCount;

        public IEnumerable<Type> Types => database.Types;

        public bool IsSealed => database.IsSealed;

        public IEnumerable<ResourceDatabaseEntry> GetEntries() => database.GetEntries();

        public IEnumerable<ResourceDatabaseEntry> GetEntries(ResourceId id) => database.GetEntries(id);

        public IEnumerable<ResourceDatabaseEntry> GetEntries(Type resourceDatabaseEntryType) => database.GetEntries(resourceDatabaseEntryType);

        public ResourceDatabaseEntry GetEntry(Type resourceDatabaseEntryType, ResourceId id) => database.GetEntry(resourceDatabaseEntryType, id);

        public void AddEntry(ResourceDatabaseEntry entry) => database.AddEntry(entry);

        public void Clear() => database.Clear();

        /// <summary>
        /// Sealing state lives only in the inner database, and IsSealed reads it back from there.
        /// </summary>
        public void Seal() => database.Seal();

        public void ToStream(Stream stream, IObjectWriter<IResourceDatabase> writer, ResourceDatabaseFormatOptions options = null)
            => database.ToStream(stream, writer, options);

        /// <summary>
        /// Fills this instance's inner database in place rather than returning a new database.
        /// </summary>
        public void PopulateFromStream(Stream stream, IObjectReader<IResourceDatabase> reader)
            => database.PopulateFromStream(stream, reader);
    }
}
