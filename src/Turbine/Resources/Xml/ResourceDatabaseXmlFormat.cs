using System;
using System.Linq;
using System.Xml;
using Turbine.DependencyInjection;
using static Turbine.Guard;
using Turbine.IO;
using Turbine.Xml;
using Turbine.ComponentModel;
using Turbine.Logging;

namespace Turbine.Resources.Xml
{
	/// <summary>
	/// Provides functionality for the reading and writing of resource databases to XML.
	/// </summary>
	public class ResourceDatabaseXmlFormat : XmlObjectFormat<IResourceDatabase>
	{
		/// <summary>
		/// The format version.
		/// </summary>
		public static int FormatVersion = 1;

		/// <summary>
		/// The name of the format version attribute.
		/// </summary>
		private const string FormatVersionAttribute = "FormatVersion";


		/// <summary>
		/// Initialises a new instance of the <see cref="ResourceDatabaseXmlFormat"/> class.
		/// </summary>
		/// <param name="configureServices">An <see cref="Action{IServiceCollection}" /> that can configure the <see cref="IServiceCollection"/> to be used during reading and writing operations, or null to leave the dependency injection container unmodified.</param>
		public ResourceDatabaseXmlFormat(Action<IServiceCollection> configureServices = null)
			: this(configureServices, configureServices)
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="ResourceDatabaseXmlFormat"/> class.
		/// </summary>
		/// <param name="configureReaderServices">An <see cref="Action{IServiceCollection}" /> that can configure the <see cref="IServiceCollection"/> to be used during reading operations, or null to leave the dependency injection container unmodified.</param>
		/// <param name="configureWriterServices">An <see cref="Action{IServiceCollection}" /> that can configure the <see cref="IServiceCollection"/> to be used during writing operations, or null to leave the dependency injection container unmodified.</param>
		public ResourceDatabaseXmlFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
			: base(configureReaderServices, configureWriterServices)
		{
		}

		/// <summary>
		/// Gets the name that should be used when writing the specified object to an XML element.
		/// </summary>
		/// <param name="instance">The instance of the object that is to be written to an XML element.</param>
		/// <returns>The name.</returns>
		public override string GetPreferredElementName(object instance)
		{
			return "ResourceDatabase";
		}

		/// <summary>
		/// Creates the resource database instance used by the reader.
		/// </summary>
		protected virtual ResourceDatabase CreateResourceDatabase()
		{
			return new ResourceDatabase(null);
		}

		/// <summary>
		/// Gets the XML writer settings.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext" /> to use during the operation.</param>
		protected override XmlWriterSettings GetXmlWriterSettings(ISerializationContext context)
		{
			// Writer settings registered in the context take precedence, and the base settings are
			// used when there is no context, no options service, or no settings on it.
			return context?.GetService<ResourceDatabaseXmlFormatOptions>()?.XmlWriterSettings ?? base.GetXmlWriterSettings(context);
		}

		/// <summary>
		/// Reads an instance of the specified type from the specified element.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext" /> to use during the operation.</param>
		/// <param name="element">The element from which to read the object.</param>
		public override IResourceDatabase Read(ISerializationContext context, XmlElement element)
		{
			Argument.IsNotNull(element, nameof(element));

			string versionString = element.GetAttribute(FormatVersionAttribute);
			int version = 0;

			// A missing attribute is an empty string, which also fails to parse, so the format
			// version is mandatory, unlike the per-entry version.
			if (!Int32.TryParse(versionString, out version))
				throw new FormatException($"Failed to parse version string \"{versionString}\" for resource database.");

			// Only an exact match is accepted, so both older and newer files are refused.
			Guard.State.IsTrue(version == FormatVersion, "The version of the resource database being loaded is {0} but only version {1} is supported.", version, FormatVersion);

			// A database supplied through the context is filled in place; otherwise a new one is
			// created without a log manager.
			var database = context?.GetService<ResourceDatabase>() ?? this.CreateResourceDatabase();

			// The holder is given the database before any entry is read, so entry formats
			// resolving it during reading see the database being built.
			var dbValueOwner = context?.GetService<ValueOwner<ResourceDatabase>>();

			if (dbValueOwner != null)
				dbValueOwner.Value = database;

			// Unlike the lookups above, this one dereferences the context directly, so reading
			// needs a non-null context that provides the object format.
			var objectFormat = context.GetRequiredService<IXmlObjectFormat>();

			// Only element children are read; comments, text and whitespace nodes are skipped.
			foreach (var child in element.ChildNodes.OfType<XmlElement>())
			{
				var childObject = objectFormat.Read(context, child);

				Guard.State.IsNotNull(childObject, "Failed to read child object from element \"{0}\" while reading a resource database.", child.LocalName);
				// Any child that does not read as a resource database entry stops the whole load
				// rather than being skipped.
				Guard.State.IsNotNull(childObject as ResourceDatabaseEntry, "Failed to cast a child object of type \"{0}\" to a resource database entry while reading a resource database.", childObject?.GetType());

				database.AddEntry((ResourceDatabaseEntry)childObject);
			}

			return database;
		}

		/// <summary>
		/// Writes an instance of the specified type to the specified element.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext" /> to use during the operation.</param>
		/// <param name="element">The element to which the instance should be written.</param>
		/// <param name="instance">The instance that should be written.</param>
		public override void Write(ISerializationContext context, XmlElement element, IResourceDatabase instance)
		{
			Guard.Argument.IsNotNull(element, nameof(element));
			Guard.Argument.IsNotNull(instance, nameof(instance));

			// The format version is written first so that the reader checks it before touching any
			// entry.
			element.SetAttribute(FormatVersionAttribute, FormatVersion.ToString());

			var entries = instance.GetEntries();

			var filter = context?.GetService<IResourceDatabaseEntryFilter>();

			// A filter registered in the context can drop or replace entries for this save only;
			// the database itself is left unchanged.
			if (filter != null)
				entries = filter.FilterEntries(context, entries);

			var objectFormat = context.GetRequiredService<IXmlObjectFormat>();

			foreach (var entry in entries)
			{
				// The element name comes from the format chosen for each entry, which is how the
				// reader later selects the matching format.
				string name = objectFormat.GetPreferredElementName(entry);
				var child = element.OwnerDocument.CreateElement(name);

				// The child is filled in before being appended, so it is only added to the
				// document if writing succeeds.
				objectFormat.Write(context, child, entry);
				element.AppendChild(child);
			}
		}
	}
}
