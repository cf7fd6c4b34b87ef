/*
 * Provides lazily created, shared format instances for client XML documents: build maps, build
 * environments and client bootstrapper options. Each property builds its format on first access
 * and caches it in a static field. The build map and environment formats also register
 * element-name-to-type maps, per-type formats, and resolving services so that child elements are
 * dispatched to the right format.
 */
namespace Turbine.Client.Xml
{
    using System;

    using Turbine.DependencyInjection;
    using Turbine.IO;
    using Turbine.Resources;
    using Turbine.Resources.Xml;
    using Turbine.Xml;

    public class ClientXmlFormats
    {
        public static IObjectFormat<BuildMap> BuildMap
        {
            get
            {
                // The first call creates and stores the format, and later calls return the stored
                // instance.
                return ClientXmlFormats.buildMap
                    ?? (ClientXmlFormats.buildMap = new BuildMapXmlFormat(serviceCollection =>
                    {
                        serviceCollection.AddXmlElementTypeResolver(
                            elementNameMap =>
                            {
                                // Both "Environment" and "Env" map to BuildMapEnvironment, so
                                // documents using either name read the same way.
                                elementNameMap["Version"] = typeof(BuildMapVersion);

                                elementNameMap["Environment"] = typeof(BuildMapEnvironment);
                                elementNameMap["Env"] = typeof(BuildMapEnvironment);
                            });

                        serviceCollection.AddXmlObjectFormatResolver(
                            formats =>
                            {
                                // The BuildMap entry is a separate, unconfigured instance, not the
                                // cached format being built here.
                                formats[typeof(BuildMap)] = new BuildMapXmlFormat();
                                formats[typeof(BuildMapVersion)] = new BuildMapVersionXmlFormat();

                                formats[typeof(BuildMapEnvironment)] = new BuildMapEnvironmentXmlFormat();
                            });

                        serviceCollection.AddXmlObjectFormatByElementResolver();
                        serviceCollection.AddResolvingXmlObjectFormat();
                    }));
            }
        }
        private static IObjectFormat<BuildMap> buildMap;

        public static IObjectFormat<BuildEnvironment> Environment
        {
            get
            {
                return ClientXmlFormats.environment
                    ?? (ClientXmlFormats.environment = new BuildEnvironmentXmlFormat(serviceCollection =>
                    {
                        serviceCollection.AddXmlElementTypeResolver(
                            elementNameMap =>
                            {
                                // DeviceMapping is the only child element name mapped for
                                // environment documents.
                                elementNameMap["DeviceMapping"] = typeof(BuildEnvironmentDeviceMapping);
                            });

                        serviceCollection.AddXmlObjectFormatResolver(
                            formats =>
                            {
                                formats[typeof(BuildEnvironmentDeviceMapping)] = new BuildEnvironmentDeviceMappingXmlFormat();
                            });

                        serviceCollection.AddXmlObjectFormatByElementResolver();
                        serviceCollection.AddResolvingXmlObjectFormat();
                    }));
            }
        }

        private static IObjectFormat<BuildEnvironment> environment;

        public static IObjectFormat<ClientBootstrapperOptions> ClientBootstrapperOptions
        {
            get
            {
                // This format is created without service configuration.
                return ClientXmlFormats.clientBootstrapperOptions
                    ?? (ClientXmlFormats.clientBootstrapperOptions = new ClientBootstrapperOptionsXmlFormat());
            }
        }

        private static IObjectFormat<ClientBootstrapperOptions> clientBootstrapperOptions;
    }
}
