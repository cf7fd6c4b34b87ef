using System;
using System.Xml;
using Turbine.IO;
using Turbine.Xml;

namespace Turbine.Resources.Xml
{
	/// <summary>
	/// Provides functionality for the writing of resource database metadata to XML.
	/// </summary>
	public class ResourceDatabaseMetadataXmlFormat : XmlObjectFormat<ResourceDatabaseMetadata>
	{
		/// <summary>
		/// The name of the creation date attribute.
		/// </summary>
		private const string CreatedOnAttribute = "CreatedOn";


		/// <summary>
		/// Reads an instance of the specified type from the specified element.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext" /> to use during the operation.</param>
		/// <param name="element">The element from which to read the object.</param>
		public override ResourceDatabaseMetadata Read(ISerializationContext context, XmlElement element)
		{
			// The stored text carries no offset, so the kind is forced to UTC to match the
			// universal time written by Write.
			return new ResourceDatabaseMetadata(DateTime.SpecifyKind(element.GetAttributeAsDateTime(CreatedOnAttribute), DateTimeKind.Utc));
		}

		/// <summary>
		/// Writes an instance of the specified type to the specified element.
		/// </summary>
		/// <param name="context">The <see cref="ISerializationContext" /> to use during the operation.</param>
		/// <param name="element">The element to which the instance should be written.</param>
		/// <param name="instance">The instance that should be written.</param>
		public override void Write(ISerializationContext context, XmlElement element, ResourceDatabaseMetadata instance)
		{
			// The sortable "s" pattern drops fractional seconds and the offset, so a round trip
			// keeps whole-second UTC time only.
			element.SetAttribute(CreatedOnAttribute, instance.CreatedOn.ToUniversalTime().ToString("s"));
		}
	}
}
