/*
 * Provides shared JSON formats for build maps, build environments and client bootstrapper options,
 * each created on first access and reused afterwards. The build map and environment formats
 * receive a callback that registers formats for their nested types through a JSON object format
 * resolver on a service collection.
 */
namespace Turbine.Client.Json {
	using Turbine.DependencyInjection;
	using Turbine.IO;
	using Turbine.Json;

	public class ClientJsonFormats {
		private static IObjectFormat<BuildMap> buildMap;

		public static IObjectFormat<BuildMap> BuildMap {
			get {
				return buildMap ?? (buildMap = new BuildMapJsonFormat(serviceCollection => {
					serviceCollection.AddJsonObjectFormatResolver(formats => {
							// This resolver entry is a separate BuildMapJsonFormat instance, not
							// the cached one returned by this property.
							formats[typeof(BuildMap)] = new BuildMapJsonFormat();
							formats[typeof(BuildMapVersion)] = new BuildMapVersionJsonFormat();
							formats[typeof(BuildMapEnvironment)] = new BuildMapEnvironmentJsonFormat();
							});
				}));
			}
		}
		private static IObjectFormat<BuildEnvironment> environment;

		public static IObjectFormat<BuildEnvironment> Environment {
			get {
				return environment ?? (environment = new BuildEnvironmentJsonFormat(serviceCollection => {
					serviceCollection.AddJsonObjectFormatResolver(formats => {
							formats[typeof(BuildEnvironmentDeviceMapping)] = new BuildEnvironmentDeviceMappingJsonFormat();
							});
				}));
			}
		}

		private static IObjectFormat<ClientBootstrapperOptions> clientBootstrapperOptions;

		public static IObjectFormat<ClientBootstrapperOptions> ClientBootstrapperOptions {
			get {
				// Unlike the other two formats, this one gets no resolver callback, so it
				// registers no nested type formats.
				return clientBootstrapperOptions ?? (clientBootstrapperOptions = new ClientBootstrapperOptionsJsonFormat());
			}
		}

	}
}
