/*
 * Converts a BuildEnvironment to and from JSON, holding a directory and a "deviceMappings" array.
 * Each array element is handed to whichever format the context's IJsonObjectFormatResolver returns
 * for BuildEnvironmentDeviceMapping. That makes the context a required argument in both
 * directions, and the resolver has to be available from it. A missing mappings array reads as an
 * empty list.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Turbine.Client;
using Turbine.Collections;
using Turbine.Json;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Client.Json
{
    public class BuildEnvironmentJsonFormat : JsonObjectFormat<BuildEnvironment>
    {
        private const string EnvironmentProperty = "environment";
        private const string DirectoryProperty = "directory";
        private const string DeviceMappingsProperty = "deviceMappings";
        
        public BuildEnvironmentJsonFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices)
        {
        }
        public BuildEnvironmentJsonFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices)
        {
        }

        public override BuildEnvironment Read(ISerializationContext context, JObject jObject)
        {
            // Unlike the device-mapping format, the context is checked here because it is needed
            // to look up the nested format.
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            var jsonFormatResolver = context.GetRequiredService<IJsonObjectFormatResolver>();
            // The resolver returns a non-generic format, so results from its Read are cast back to
            // BuildEnvironmentDeviceMapping.
            var deviceMappingFormat = jsonFormatResolver.GetJsonObjectFormat(typeof(BuildEnvironmentDeviceMapping));

            // Properties
            var directory = (string)jObject[DirectoryProperty];

            // Device mappings
            var jDeviceMappings = jObject[DeviceMappingsProperty] as JArray;
            // Every array item is cast to JObject, so a string or number in "deviceMappings"
            // throws InvalidCastException instead of being skipped.
            var deviceMappings = jDeviceMappings?.Select(t => (BuildEnvironmentDeviceMapping)deviceMappingFormat.Read(context, (JObject)t)).ToList();

            // Create
            return new BuildEnvironment {
                Directory = directory,
                DeviceMappings = deviceMappings ?? ListUtils<BuildEnvironmentDeviceMapping>.Empty
            };
        }
        public override void Write(ISerializationContext context, JObject jObject, BuildEnvironment instance)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            var jsonFormatResolver = context.GetRequiredService<IJsonObjectFormatResolver>();
            var deviceMappingFormat = jsonFormatResolver.GetJsonObjectFormat(typeof(BuildEnvironmentDeviceMapping));

            // Properties
            jObject[DirectoryProperty] = instance.Directory;

            // DeviceMaps
            var jDeviceMaps = new JArray();
            jObject[DeviceMappingsProperty] = jDeviceMaps;

            // Each mapping gets a fresh JObject, which the nested format fills before it is added
            // to the array, so the entries stay separate.
            foreach(BuildEnvironmentDeviceMapping deviceMapping in instance?.DeviceMappings) {
                // Device
                var jDeviceMapping = new JObject();

                deviceMappingFormat.Write(context, jDeviceMapping, deviceMapping);

                jDeviceMaps.Add(jDeviceMapping);
            }
        }
    }
}
