/*
 * Converts one device mapping between a JSON object and a BuildEnvironmentDeviceMapping, reading
 * the platform, directory and device list and writing them back. Read accepts the directory under
 * any name in DirectoryProperties, but Write emits only the first one, "directory". The device
 * list is cleaned on the way in: for example, ["ios", "", null] reads as ["ios"].
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Turbine.Client;
using Turbine.Collections;
using Turbine.Json;
using Turbine.DependencyInjection;
using Turbine.IO;
using static Turbine.Json.JObjectExtensions;

namespace Turbine.Client.Json
{
    public class BuildEnvironmentDeviceMappingJsonFormat : JsonObjectFormat<BuildEnvironmentDeviceMapping>
    {
        private const string DeviceMappingElement = "deviceMapping";
        private const string PlatformProperty = "platform";
        /// <summary>
        /// Read passes the whole list to GetFirstPropertyWithValue, while Write uses only element
        /// 0, so reordering this array changes the key that gets written.
        /// </summary>
        private readonly string[] DirectoryProperties = new[] { "directory", "location" };
        private const string DevicesProperty = "devices";
        private const string ProductProperty = "product";

        /// <summary>
        /// The service-configuration callbacks are handed unchanged to JsonObjectFormat; this class
        /// uses none of them itself.
        /// </summary>
        public BuildEnvironmentDeviceMappingJsonFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices)
        {
        }
        public BuildEnvironmentDeviceMappingJsonFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices)
        {
        }

        /// <summary>
        /// The context is not used or checked here, so a null context is accepted.
        /// </summary>
        public override BuildEnvironmentDeviceMapping Read(ISerializationContext context, JObject jObject)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            // Properties
            var platform = (string)jObject[PlatformProperty];
            var directory = jObject.GetFirstPropertyWithValue(DirectoryProperties);

            // Devices
            var jDevices = jObject[DevicesProperty] as JArray;
            // A missing "devices" key, or one that is not an array, leaves devices null; null and
            // empty entries are filtered out after the string cast.
            var devices = jDevices?.Select(t => (string)t).Where(s => !string.IsNullOrEmpty(s)).ToList();

            // Create
            return new BuildEnvironmentDeviceMapping {
                Platform = platform,
                Directory = directory,
                SupportedDevices = devices ?? ListUtils<string>.Empty
            };
        }
        public override void Write(ISerializationContext context, JObject jObject, BuildEnvironmentDeviceMapping instance)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            // Properties
            jObject[PlatformProperty] = instance.Platform;
            jObject[DirectoryProperties.First()] = instance.Directory;

            // Devices
            var jDevices = new JArray();
            // The array is attached before it is filled; it is the same instance, so entries added
            // afterwards still appear in the output.
            jObject[DevicesProperty] = jDevices;

            foreach(var device in instance.SupportedDevices)
                jDevices.Add(device);
        }
    }
}
