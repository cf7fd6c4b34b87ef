/*
 * Maps a BuildEnvironmentDeviceMapping to and from one XML element. Platform and Directory become
 * attributes, and each supported device becomes a child Device element that carries a Product
 * attribute. Read builds a new mapping from the element. Write fills an element that the caller
 * has already created, usually one named by GetPreferredElementName.
 */
using System;
using System.Linq;
using Turbine.IO;
using Turbine.Xml;


namespace Turbine.Client.Xml
{
	public class BuildEnvironmentDeviceMappingXmlFormat : XmlObjectFormat<BuildEnvironmentDeviceMapping>
	{
		private const string DeviceMappingElement = "DeviceMapping";
		private const string PlatformAttribute = "Platform";
		/// <summary>
		/// Read passes both names to GetFirstAttributeWithValue, so either spelling is accepted on
		/// input. Write only ever emits the first one, "Directory".
		/// </summary>
		private readonly string[] DirectoryAttributes = new[] { "Directory", "Location" };
		private const string DeviceElement = "Device";
		private const string ProductAttribute = "Product";


		public BuildEnvironmentDeviceMappingXmlFormat(Action<DependencyInjection.IServiceCollection> configureServices = null) : base(configureServices)
		{
		}

		public BuildEnvironmentDeviceMappingXmlFormat(Action<DependencyInjection.IServiceCollection> configureReaderServices, Action<DependencyInjection.IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices)
		{
		}

		public override string GetPreferredElementName(object instance) => DeviceMappingElement;

		public override BuildEnvironmentDeviceMapping Read(ISerializationContext context, System.Xml.XmlElement element)
		{
			// XmlElement.GetAttribute returns an empty string, not null, when Platform is absent.
			var platform = element.GetAttribute(PlatformAttribute);
			var directory = element.GetFirstAttributeWithValue(DirectoryAttributes);
			// Only direct children whose local name is exactly "Device" count, since the match is
			// case-sensitive and ignores namespace prefixes. A device with a missing or empty
			// Product is dropped, so <Device/> adds nothing to the list.
			var supportedDevices = element
				.ChildNodes.OfType<System.Xml.XmlElement>()
				.Where(deviceElement => deviceElement.LocalName.Equals(DeviceElement))
				.Select(deviceElement => deviceElement.GetAttribute(ProductAttribute))
				.Where(p => !string.IsNullOrEmpty(p))
				.ToList()
			;

			return new BuildEnvironmentDeviceMapping()
			{
				Platform = platform,
				Directory = directory,
				SupportedDevices = supportedDevices,
			};
		}

		public override void Write(ISerializationContext context, System.Xml.XmlElement element, BuildEnvironmentDeviceMapping instance)
		{
			Guard.Argument.IsNotNull(context, nameof(context));
			Guard.Argument.IsNotNull(element, nameof(element));
			Guard.Argument.IsNotNull(instance, nameof(instance));
			var xmlObjectFormat = context.GetRequiredService<IXmlObjectFormat>();

			element.SetAttribute(PlatformAttribute, instance.Platform);
			element.SetAttribute(DirectoryAttributes.First(), instance.Directory);

			var doc = element.OwnerDocument;
			// Device elements are appended after any children the element already has, in list
			// order.
			foreach (var supportedDevice in instance.SupportedDevices)
			{
				var deviceElement = doc.CreateElement(DeviceElement);
				deviceElement.SetAttribute(ProductAttribute, supportedDevice);
				element.AppendChild(deviceElement);
			}
		}
	}
}
