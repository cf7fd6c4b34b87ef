/*
 * Maps a BuildEnvironment to an XML element that has a Directory attribute and a DeviceMappings
 * container. The individual mappings are not parsed here. Read and Write fetch IXmlObjectFormat
 * from the serialization context and delegate each child to it, so that service must be registered
 * and must handle BuildEnvironmentDeviceMapping for both directions to work.
 */
using System;
using System.Linq;
using Turbine.IO;
using Turbine.Xml;


namespace Turbine.Client.Xml
{
	public class BuildEnvironmentXmlFormat : XmlObjectFormat<BuildEnvironment>
	{
		private const string EnvironmentElement = "Environment";
		private const string DirectoryAttribute = "Directory";

		private const string DeviceMappingsElement = "DeviceMappings";
		private const string DeviceMappingElement = "DeviceMapping";


		public BuildEnvironmentXmlFormat(Action<DependencyInjection.IServiceCollection> configureServices = null) : base(configureServices)
		{
		}

		public BuildEnvironmentXmlFormat(Action<DependencyInjection.IServiceCollection> configureReaderServices, Action<DependencyInjection.IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices)
		{
		}

		public override string GetPreferredElementName(object instance) => EnvironmentElement;

		public override BuildEnvironment Read(ISerializationContext context, System.Xml.XmlElement element)
		{
			Guard.Argument.IsNotNull(context, nameof(context));
			Guard.Argument.IsNotNull(element, nameof(element));
			var xmlObjectFormat = context.GetRequiredService<IXmlObjectFormat>();

			// GetAttribute yields an empty string rather than null when Directory is missing.
			var directory = element.GetAttribute(DirectoryAttribute);
			// Only the first DeviceMappings child is used, and any later ones are ignored.
			var deviceMappingsElement = element.ChildNodes.OfType<System.Xml.XmlElement>()
				.Where(childElement => childElement.LocalName.Equals(DeviceMappingsElement))
				.FirstOrDefault()
			;
			// With no container, the null-conditional chain yields null and the empty sequence
			// takes over, so DeviceMappings becomes an empty list rather than null. Each
			// DeviceMapping child is read by the shared service and cast, and a result of another
			// type throws InvalidCastException.
			var deviceMappings = (deviceMappingsElement?.ChildNodes?.OfType<System.Xml.XmlElement>() ?? Enumerable.Empty<System.Xml.XmlElement>())
				.Where(versionElement => versionElement.LocalName.Equals(DeviceMappingElement))
				.Select(versionElement => (BuildEnvironmentDeviceMapping)xmlObjectFormat.Read(context, versionElement))
				.ToList()
			;

			var instance = new BuildEnvironment
			{
				Directory = directory,
				DeviceMappings = deviceMappings,
			};
			return instance;
		}

		public override void Write(ISerializationContext context, System.Xml.XmlElement element, BuildEnvironment instance)
		{
			Guard.Argument.IsNotNull(context, nameof(context));
			Guard.Argument.IsNotNull(element, nameof(element));
			Guard.Argument.IsNotNull(instance, nameof(instance));
			var xmlObjectFormat = context.GetRequiredService<IXmlObjectFormat>();

			element.SetAttribute(DirectoryAttribute, instance.Directory);

			var doc = element.OwnerDocument;
			// The container is written even when the list is empty, which gives <DeviceMappings/>.
			var deviceMappingsElement = doc.CreateElement(DeviceMappingsElement);
			foreach (var deviceMapping in instance?.DeviceMappings)
			{
				// Child element names come from the service, not from this class, so they match
				// whatever name the service chooses for each mapping.
				var elementName = xmlObjectFormat.GetPreferredElementName(deviceMapping);
				var versionElement = doc.CreateElement(elementName);
				xmlObjectFormat.Write(context, versionElement, deviceMapping);
				deviceMappingsElement.AppendChild(versionElement);
			}
			element.AppendChild(deviceMappingsElement);
		}
	}
}
