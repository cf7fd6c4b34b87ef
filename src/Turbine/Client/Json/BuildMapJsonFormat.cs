/*
 * Converts a whole BuildMap to and from JSON, as a list of versions and a list of environments.
 * Each list element goes to the format that the context's resolver returns for BuildMapVersion or
 * BuildMapEnvironment. On read, each list is looked up under its main key first and then under an
 * alternate key, and a missing list becomes an empty list. On write, only the main keys "versions"
 * and "environments" are produced. That means a file that used "versionMap" or "env" is normalised
 * when it is saved again.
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
    public class BuildMapJsonFormat : JsonObjectFormat<BuildMap>
    {
        private const string VersionsProperty = "versions";
        private const string VersionsAlternateProperty = "versionMap";
        private const string EnvironmentsProperty = "environments";
        private const string EnvironmentAlternateProperty = "env";

        public BuildMapJsonFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices)
        {
        }
        public BuildMapJsonFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices)
        {
        }
        
        public override BuildMap Read(ISerializationContext context, JObject jObject)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            // Both nested formats are resolved once, before any elements are converted, and then
            // reused for every array item.
            var jsonFormatResolver = context.GetRequiredService<IJsonObjectFormatResolver>();
            var versionFormat = jsonFormatResolver.GetJsonObjectFormat(typeof(BuildMapVersion));
            var environmentFormat = jsonFormatResolver.GetJsonObjectFormat(typeof(BuildMapEnvironment));

            // Create
            var buildMap = new BuildMap();

            // Versions
            var jVersions = (jObject[VersionsProperty] ?? jObject[VersionsAlternateProperty]) as JArray;
            // Every item is cast to JObject, so an item that is not an object throws instead of
            // being skipped.
            var versions = jVersions?.Select(t => (BuildMapVersion)versionFormat.Read(context, (JObject)t)).ToList();

            buildMap.Versions = versions ?? ListUtils<BuildMapVersion>.Empty;

            // Environments
            var jEnvironments = (jObject[EnvironmentsProperty] ?? jObject[EnvironmentAlternateProperty]) as JArray;
            var environments = jEnvironments?.Select(t => (BuildMapEnvironment)environmentFormat.Read(context, (JObject)t)).ToList();

            buildMap.Environments = environments ?? ListUtils<BuildMapEnvironment>.Empty;

            return buildMap;
        }
        public override void Write(ISerializationContext context, JObject jObject, BuildMap instance)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            var jsonFormatResolver = context.GetRequiredService<IJsonObjectFormatResolver>();
            var versionFormat = jsonFormatResolver.GetJsonObjectFormat(typeof(BuildMapVersion));
            var environmentFormat = jsonFormatResolver.GetJsonObjectFormat(typeof(BuildMapEnvironment));

            // Versions
            var jVersions = new JArray();
            jObject[VersionsProperty] = jVersions;

            // Versions are written before environments, so the output keys always come in this
            // order.
            foreach(BuildMapVersion version in instance?.Versions) {
                // Version
                var jVersion = new JObject();

                versionFormat.Write(context, jVersion, version);

                jVersions.Add(jVersion);
            }

            // Environments
            var jEnvironments = new JArray();
            jObject[EnvironmentsProperty] = jEnvironments;

            foreach(BuildMapEnvironment environment in instance?.Environments) {
                // Environment
                var jEnvironment = new JObject();

                environmentFormat.Write(context, jEnvironment, environment);

                jEnvironments.Add(jEnvironment);
            }
        }
    }
}
