/*
 * Serializes a BuildMap as two container elements, one holding versions and one holding
 * environments. Read finds each container among the direct children and hands every matching item
 * to the IXmlObjectFormat service from the context. Write asks the same service for each item's
 * element name and content. The item formats therefore live in the service, and this class only
 * decides which containers and item names count.
 */
using System;
using System.Linq;
using Turbine.IO;
using Turbine.Xml;


namespace Turbine.Client.Xml
{
	public class BuildMapXmlFormat : XmlObjectFormat<BuildMap>
	{
		private const string VersionsElement = "Versions";
		private const string VersionsAlternateElement = "VersionMap";
		private const string VersionElement = "Version";
		private const string EnvironmentsElement = "Environments";
		private const string EnvironmentElement = "Environment";
		private const string EnvironmentAlternateElement = "Env";


		public BuildMapXmlFormat(Action<DependencyInjection.IServiceCollection> configureServices = null) : base(configureServices)
		{
		}

		public BuildMapXmlFormat(Action<DependencyInjection.IServiceCollection> configureReaderServices, Action<DependencyInjection.IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices)
		{
		}

		public override BuildMap Read(ISerializationContext context, System.Xml.XmlElement element)
		{
			Guard.Argument.IsNotNull(context, nameof(context));
			Guard.Argument.IsNotNull(element, nameof(element));
			var xmlObjectFormat = context.GetRequiredService<IXmlObjectFormat>();

			var instance = new BuildMap();
			// Either "Versions" or "VersionMap" is accepted. Whichever appears first among the
			// children is used, and the rest are ignored.
			var versionsElement = element.ChildNodes.OfType<System.Xml.XmlElement>()
				.Where(childElement => childElement.LocalName.Equals(VersionsElement) || childElement.LocalName.Equals(VersionsAlternateElement))
				.FirstOrDefault()
			;
			// With no container, the list is empty rather than null. Only children named exactly
			// "Version" are read, and other element names inside the container are skipped
			// silently. Each result is cast, so the service must return a BuildMapVersion for
			// these elements.
			instance.Versions = (versionsElement?.ChildNodes?.OfType<System.Xml.XmlElement>() ?? Enumerable.Empty<System.Xml.XmlElement>())
				.Where(versionElement => versionElement.LocalName.Equals(VersionElement))
				.Select(versionElement => (BuildMapVersion)xmlObjectFormat.Read(context, versionElement))
				.ToList()
			;
			// Unlike the versions container, the environments container has only one accepted
			// name.
			var environmentsElement = element.ChildNodes.OfType<System.Xml.XmlElement>()
				.Where(childElement => childElement.LocalName.Equals(EnvironmentsElement))
				.FirstOrDefault()
			;
			// Items named "Environment" or "Env" are both read, and the cast requires the service
			// to return a BuildMapEnvironment for each.
			instance.Environments = (environmentsElement?.ChildNodes?.OfType<System.Xml.XmlElement>() ?? Enumerable.Empty<System.Xml.XmlElement>())
				.Where(environmentElement => environmentElement.LocalName.Equals(EnvironmentElement) || environmentElement.LocalName.Equals(EnvironmentAlternateElement))
				.Select(environmentElement => (BuildMapEnvironment)xmlObjectFormat.Read(context, environmentElement))
				.ToList()
			;
			return instance;
		}

		public override void Write(ISerializationContext context, System.Xml.XmlElement element, BuildMap instance)
		{
			Guard.Argument.IsNotNull(context, nameof(context));
			Guard.Argument.IsNotNull(element, nameof(element));
			Guard.Argument.IsNotNull(instance, nameof(instance));
			var xmlObjectFormat = context.GetRequiredService<IXmlObjectFormat>();

			var doc = element.OwnerDocument;
			// Write always uses the primary name "Versions", and both containers are emitted even
			// when their lists are empty.
			var versionsElement = doc.CreateElement(VersionsElement);
			foreach (var version in instance?.Versions)
			{
				// The child element is created from the name the service prefers for this object,
				// and then the service fills it before it is attached.
				var elementName = xmlObjectFormat.GetPreferredElementName(version);
				var versionElement = doc.CreateElement(elementName);
				xmlObjectFormat.Write(context, versionElement, version);
				versionsElement.AppendChild(versionElement);
			}
			element.AppendChild(versionsElement);

			var environmentsElement = doc.CreateElement(EnvironmentsElement);
			foreach (var environment in instance?.Environments)
			{
				var elementName = xmlObjectFormat.GetPreferredElementName(environment);
				var environmentElement = doc.CreateElement(elementName);
				xmlObjectFormat.Write(context, environmentElement, environment);
				environmentsElement.AppendChild(environmentElement);
			}
			element.AppendChild(environmentsElement);
		}
	}
}
