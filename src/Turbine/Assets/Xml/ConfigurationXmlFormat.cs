/*
 * Converts a Configuration to and from an XML element that holds only the target device's name, in
 * a DeviceName attribute. Read looks that name up in the DeviceConfigurationLookup service from
 * the context to rebuild the configuration. Write stores only TargetDevice.Name.
 */
namespace Turbine.Assets.Xml {

    using System;
    using System.Xml;
    using Turbine.DependencyInjection;
    using Turbine.Devices;
    using Turbine.IO;
    using Turbine.Xml;

    /// <summary>
    /// Contains the logic that parses a <see cref="Configuration"/> object from an XML element.
    /// </summary>
    public class ConfigurationXmlFormat : XmlObjectFormat<Configuration> {

        private const string DeviceNameAttribute = "DeviceName";

        /// <summary>
        /// The first constructor takes one callback for services. The second takes separate
        /// callbacks for reading and for writing.
        /// </summary>
        public ConfigurationXmlFormat(Action<IServiceCollection> configureServices = null) : base(configureServices) {}

        public ConfigurationXmlFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices) :
            base(configureReaderServices, configureWriterServices) {}

        public override Configuration Read(ISerializationContext context, XmlElement element) {
            Guard.Argument.IsNotNull(context, "context");
            Guard.Argument.IsNotNull(element, "element");
            // XmlElement.GetAttribute returns an empty string for a missing attribute, and that
            // value is passed to the lookup as it is.
            var deviceName = element.GetAttribute(DeviceNameAttribute);
            // GetRequiredService fails if the context has no DeviceConfigurationLookup.
            var deviceConfigurationLookup = context.GetRequiredService<DeviceConfigurationLookup>();

            return new Configuration(deviceConfigurationLookup.GetDeviceConfiguration(deviceName));
        }

        public override void Write(ISerializationContext context, XmlElement element, Configuration instance) {
            Guard.Argument.IsNotNull(element, "element");
            Guard.Argument.IsNotNull(instance, "instance");
            element.SetAttribute(DeviceNameAttribute, instance.TargetDevice.Name);
        }

    }

}
