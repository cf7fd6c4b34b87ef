/*
 * Converts ClientBootstrapperOptions to and from a flat JSON object of settings: bootstrap URL,
 * file names, environment names, version, server URL, cache and temp directories, and resource
 * URIs. Read starts from a freshly constructed options object and overwrites only the settings
 * that the JSON provides. Every other setting keeps the default set by the options constructor, so
 * a partial file is enough. Write emits every setting each time, with URIs stored as strings and
 * the build environment file name stored under its main key. It has only a parameterless
 * constructor, so unlike the other formats it takes no service configuration.
 */
using Newtonsoft.Json.Linq;
using Turbine.Client;
using Turbine.Json;
using Turbine.DependencyInjection;
using Turbine.IO;
using static Turbine.Json.JObjectExtensions;

namespace Turbine.Client.Json
{
    public class ClientBootstrapperOptionsJsonFormat : JsonObjectFormat<ClientBootstrapperOptions>
    {
        private const string UseBootstrapUrlProperty = "useBootstrapUrl";
        private const string BootstrapUrlProperty = "bootstrapUrl";
        private const string BuildMapFilenameProperty = "buildMapFilename";
        /// <summary>
        /// Read looks up "buildEnvironmentFilename" first and then "environmentFilename"; Write
        /// emits only the first.
        /// </summary>
        private readonly string[] BuildEnvironmentFilenameProperties = new string[] { "buildEnvironmentFilename", "environmentFilename" };
        private const string EnvironmentNameOverrideProperty = "environmentNameOverride";
        private const string DefaultEnvironmentNameProperty = "defaultEnvironmentName";
        private const string VersionProperty = "version";
        private const string ServerUrlProperty = "serverUrl";
        private const string UseCacheProperty = "useCache";
        private const string ForceAssetBundleCacheFlushProperty = "forceAssetBundleCacheFlush";
        private const string CacheDirectoryProperty = "cacheDirectory";
        private const string TempDirectoryProperty = "tempDirectory";
        private const string ResourceUriProperty = "resourceUri";
        private const string StaticResourceUriProperty = "staticResourceUri";

        public ClientBootstrapperOptionsJsonFormat()
            : base()
        {
        }

        public override ClientBootstrapperOptions Read(ISerializationContext context, JObject jObject)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            var options = new ClientBootstrapperOptions();

            // Each getter receives the current default as its fallback, so a missing key leaves
            // that setting unchanged.
            options.UseBootstrapUrl = jObject.GetValueAsBool(UseBootstrapUrlProperty, options.UseBootstrapUrl);
            options.BootstrapUrl = jObject.GetValueAsUri(BootstrapUrlProperty, options.BootstrapUrl);
            options.BuildMapFilename = jObject.GetValueAsString(BuildMapFilenameProperty, options.BuildMapFilename);
            // This setting has no fallback parameter; if none of the names produces a value, the
            // null-coalescing keeps the default.
            options.BuildEnvironmentFilename = jObject.GetFirstPropertyWithValue(BuildEnvironmentFilenameProperties) ?? options.BuildEnvironmentFilename;
            options.EnvironmentNameOverride = jObject.GetValueAsString(EnvironmentNameOverrideProperty, options.EnvironmentNameOverride);
            options.DefaultEnvironmentName = jObject.GetValueAsString(DefaultEnvironmentNameProperty, options.DefaultEnvironmentName);
            options.Version = jObject.GetValueAsString(VersionProperty, options.Version);
            options.ServerUrl = jObject.GetValueAsString(ServerUrlProperty, options.ServerUrl);
            // UseCache is read as a nullable bool, so it can stay unset as well as being true or
            // false.
            options.UseCache = jObject.GetValueAsNullableBool(UseCacheProperty, options.UseCache);
            options.ForceAssetBundleCacheFlush = jObject.GetValueAsBool(ForceAssetBundleCacheFlushProperty, options.ForceAssetBundleCacheFlush);
            options.CacheDirectory = jObject.GetValueAsString(CacheDirectoryProperty, options.CacheDirectory);
            options.CacheDirectory = jObject.GetValueAsString(CacheDirectoryProperty, options.CacheDirectory);
            options.TempDirectory = jObject.GetValueAsString(TempDirectoryProperty, options.TempDirectory);
            options.ResourceUri = jObject.GetValueAsUri(ResourceUriProperty, options.ResourceUri);
            options.StaticResourceUri = jObject.GetValueAsUri(StaticResourceUriProperty, options.StaticResourceUri);

            return options;
        }
        public override void Write(ISerializationContext context, JObject jObject, ClientBootstrapperOptions instance)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            // The null-conditional writes a JSON null when no URI is set, which avoids calling
            // ToString on null.
            jObject[BootstrapUrlProperty] = instance.BootstrapUrl?.ToString();
            jObject[BuildEnvironmentFilenameProperties[0]] = instance.BuildEnvironmentFilename;
            jObject[BuildMapFilenameProperty] = instance.BuildMapFilename;
            jObject[CacheDirectoryProperty] = instance.CacheDirectory;
            jObject[DefaultEnvironmentNameProperty] = instance.DefaultEnvironmentName;
            jObject[EnvironmentNameOverrideProperty] = instance.EnvironmentNameOverride;
            jObject[ForceAssetBundleCacheFlushProperty] = instance.ForceAssetBundleCacheFlush;
            jObject[ResourceUriProperty] = instance.ResourceUri?.ToString();
            jObject[StaticResourceUriProperty] = instance.StaticResourceUri?.ToString();
            jObject[ServerUrlProperty] = instance.ServerUrl;
            jObject[TempDirectoryProperty] = instance.TempDirectory;
            jObject[UseBootstrapUrlProperty] = instance.UseBootstrapUrl;
            // Nullable<bool>.ToString() gives "True" or "False", or an empty string when there is
            // no value. UseCache is therefore written as text, while UseBootstrapUrl and
            // ForceAssetBundleCacheFlush above are written as JSON booleans.
            jObject[UseCacheProperty] = instance.UseCache.ToString();
            jObject[VersionProperty] = instance.Version;
        }
    }
}
