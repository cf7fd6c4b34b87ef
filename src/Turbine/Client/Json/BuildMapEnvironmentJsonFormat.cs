/*
 * Converts a BuildMapEnvironment to and from JSON, covering its id, content, environment
 * configuration, static data and a free-form "properties" object of string pairs. Read accepts
 * each of the id, content and envconfig values under any name in its array. Write uses only the
 * first name from each array, so an environment read with "name" is written back with "id". The id
 * goes to the constructor, and the remaining values are set as properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Turbine.Client;
using Turbine.Json;
using Turbine.DependencyInjection;
using Turbine.IO;
using static Turbine.Json.JObjectExtensions;

namespace Turbine.Client.Json
{
    public class BuildMapEnvironmentJsonFormat : JsonObjectFormat<BuildMapEnvironment>
    {
        private const string EnvironmentProperty = "environment";
        /// <summary>
        /// Element 0 is the key that Write emits; "name" is only looked up on read.
        /// </summary>
        private readonly string[] IdProperties = new string[] { "id", "name" };
        private readonly string[] ContentProperties = new string[] { "content" };
        private readonly string[] EnvironmentConfigurationProperties = new string[] { "envconfig" };
        private readonly string StaticDataProperty = "staticData";
        private const string PropertiesProperty = "properties";

        public BuildMapEnvironmentJsonFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices)
        {
        }
        public BuildMapEnvironmentJsonFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices)
        {
        }

        public override BuildMapEnvironment Read(ISerializationContext context, JObject jObject)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            // Properties
            var id = jObject.GetFirstPropertyWithValue(IdProperties);
            var content = jObject.GetFirstPropertyWithValue(ContentProperties);
            var envconfig = jObject.GetFirstPropertyWithValue(EnvironmentConfigurationProperties);
            // If "staticData" is missing, the fallback is an empty string rather than null.
            var staticData = jObject.GetValueAsString(StaticDataProperty, "");

            // Custom Properties
            var jProperties = jObject[PropertiesProperty] as JObject;
            var properties = new Dictionary<string, string>();

            if (jProperties != null) {
                foreach (var jProperty in jProperties.Properties()) {
                    // JObject property names are unique, so Add will not meet a duplicate key
                    // here. A JSON null value becomes a null string, and a value that is an object
                    // or an array does not convert to a string.
                    properties.Add(jProperty.Name, (string)jProperty.Value);
                }
            }

            // Create
            return new BuildMapEnvironment(id) {
                Content = content,
                EnvironmentConfig = envconfig,
                StaticData = staticData,
                Properties = properties
            };
        }
        public override void Write(ISerializationContext context, JObject jObject, BuildMapEnvironment instance)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            // Properties
            jObject[IdProperties.First()] = instance.Id;
            jObject[ContentProperties.First()] = instance.Content;
            jObject[EnvironmentConfigurationProperties.First()] = instance.EnvironmentConfig;
            jObject[StaticDataProperty] = instance.StaticData;

            // Custom Properties
            var jProperties = new JObject();
            // A "properties" object is always written, even if it has no entries, and each value
            // is stored as a string.
            jObject[PropertiesProperty] = jProperties;

            foreach (var property in instance?.Properties) {
                jProperties[property.Key] = property.Value;
            }
        }
    }
}
