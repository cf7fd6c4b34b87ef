using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Turbine.DependencyInjection;
using static Turbine.Guard;
using Turbine.IO;
using Turbine.Xml;

namespace Turbine.Resources
{
	/// <summary>
	/// Provides functionality for the writing of resource database entries to XML.
	/// </summary>
	public class ResourceDatabaseEntryXmlFormat<T> : XmlObjectFormat<ResourceDatabaseEntry> where T : ResourceDatabaseEntry, new()
	{
		/// <summary>
		/// The name of the resource ID attribute.
		/// </summary>
		public const string IdAttribute = "Id";

		/// <summary>
		/// The name of the alternate (deprecated) resource ID attribute.
		/// </summary>
		public const string IdAlternateAttribute = "ID";

		/// <summary>
		/// The name of the version attribute.
		/// </summary>
		public const string VersionAttribute = "Version";


		/// <summary>
		/// Initialises a new instance of the <see cref="ResourceDatabaseEntryXmlFormat"/> class.
		/// </summary>
		/// <param name="configureServices">An <see cref="Action"/> that can configure the <see cref="IServiceCollection"/> to be used during reading and writing operations, or null to leave the dependency injection container unmodified.</param>
		public ResourceDatabaseEntryXmlFormat(Action<IServiceCollection> configureServices = null)
			: base(configureServices)
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="ResourceDatabaseEntryXmlFormat"/> class.
		/// </summary>
		/// <param name="configureReaderServices">An <see cref="Action"/> that can configure the <see cref="IServiceCollection"/> to be used during reading operations, or null to leave the dependency injection container unmodified.</param>
		/// <param name="configureWriterServices">An <see cref="Action"/> that can configure the <see cref="IServiceCollection"/> to be used during writing operations, or null to leave the dependency injection container unmodified.</param>
		public ResourceDatabaseEntryXmlFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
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
			// The element name is taken from the entry type parameter, so every entry written by
			// this format shares one element name regardless of the runtime type of the instance.
			Argument.IsNotNull(instance, nameof(instance));
			return typeof(T).Name;
		}

		/// <summary>
		/// Reads an instance of the specified type from the specified element.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext"/> to use during the operation.</param>
		/// <param name="element">The element from which to read the object.</param>
		public sealed override ResourceDatabaseEntry Read(ISerializationContext context, XmlElement element)
		{
			// The concrete entry type is created here so derived formats only need to fill in
			// fields through Populate.
			var instance = new T();
			this.Populate(context, element, instance);
			return instance;
		}

		/// <summary>
		/// Derived formats can override this to read extra attributes, and should call the base
		/// first so the identifier and version are set.
		/// </summary>
		protected virtual void Populate(ISerializationContext context, XmlElement element, T instance)
		{
			// The current "Id" attribute is tried before the deprecated "ID" spelling; if neither
			// has a value the identifier is cast from null.
			instance.ResourceId = (ResourceId) this.GetFirstSetAttribute(element, IdAttribute, IdAlternateAttribute);

			string versionString = element.GetAttribute(VersionAttribute);
			uint version = 0;

			// A missing or empty Version attribute leaves the version at 0, while any text that is
			// not an unsigned 32-bit number, such as "-1" or "1.5", is rejected.
			if (!String.IsNullOrEmpty(versionString) && !UInt32.TryParse(versionString, out version))
				throw new FormatException($"Failed to parse version for resource \"{instance.ResourceId}\". Unexpected value \"{versionString}\".");

			instance.Version = version;
		}
		
		/// <summary>
		/// Writes an instance of the specified type to the specified element.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext"/> to use during the operation.</param>
		/// <param name="element">The element to which the instance should be written.</param>
		/// <param name="instance">The instance that should be written.</param>
		public sealed override void Write(ISerializationContext context, XmlElement element, ResourceDatabaseEntry instance)
		{
			// The cast throws InvalidCastException when the entry is not of the type parameter, so
			// each entry type needs a matching format.
			this.Write(context, element, (T) instance);
		}

		protected virtual void Write(ISerializationContext context, XmlElement element, T instance)
		{
			// The identifier is written under the current "Id" name only, so files read with the
			// deprecated "ID" spelling are saved back with "Id".
			element.SetAttribute(IdAttribute, instance.ResourceId.Value);
			// A version of 0 is omitted, which matches the reader treating a missing attribute as
			// 0.
			element.SetNonDefaultAttribute(VersionAttribute, instance.Version, 0u);
		}

		/// <summary>
		/// Gets the value of the first attribute with one of the specified names, or null if none of the attributes are specified or have a value.
		/// </summary>
		/// <param name="element">The element from which to read the attributes.</param>
		/// <param name="attributeNames">The name of all of the attributes to search for.</param>
		/// <returns>The value of the first attribute found.</returns>
		protected string GetFirstSetAttribute(XmlElement element, params string[] attributeNames)
		{
			// SingleOrDefault throws when more than one of the named attributes has a value, so an
			// element carrying both "Id" and "ID" fails to load rather than picking one.
			return attributeNames
				.Select(x => new { name = x, value = element.GetAttribute(x) })
				.Where(x => !String.IsNullOrEmpty(x.value))
				.Select(x => x.value)
				.SingleOrDefault();
		}

		/// <summary>
		/// Reads a list of resource IDs from an attribute.
		/// </summary>
		/// <param name="element">The element from which to read the list.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <returns>The list.</returns>
		protected IList<ResourceId> GetResourceIdList(XmlElement element, string attributeName)
		{
			// Empty segments are dropped, so "a,,b" yields two identifiers and a missing attribute
			// yields none; spaces around commas are kept as part of each identifier.
			var idStrings = element.GetAttribute(attributeName).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			// No identifiers gives null rather than an empty list, matching the writer, which
			// skips a null list.
			if (idStrings.Length == 0)
				return null;

			return idStrings.Select(x => new ResourceId(x)).ToList();
		}

		/// <summary>
		/// Writes a list of resource IDs to an attribute.
		/// </summary>
		/// <param name="element">The element to which to write the list.</param>
		/// <param name="attributeName">The name of the attribute.</param>
		/// <param name="ids">The list of IDs to write.</param>
		protected void WriteResourceIdList(XmlElement element, string attributeName, IList<ResourceId> ids)
		{
			// A null list writes nothing, so reading it back gives null again.
			if (ids != null)
				element.SetNonDefaultAttribute(attributeName, String.Join(",", ids.Select(x => x.Value).ToArray()), null);
		}
	}
}
