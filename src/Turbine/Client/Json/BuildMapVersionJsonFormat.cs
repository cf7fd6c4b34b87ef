/*
 * Converts one BuildMapVersion to and from a flat JSON object. Read collects every field as a
 * string, allowing alternate key names for the environment, description and enabled flag. It turns
 * "enabled" into a bool and "flags" into BuildMapVersionFlags, then passes everything to the
 * constructor. Write emits only the first name from each array.
 */
using Newtonsoft.Json.Linq;
using Turbine.Client;
using Turbine.Json;
using Turbine.DependencyInjection;
using Turbine.IO;
using System.Linq;
using System;
using static Turbine.Json.JObjectExtensions;

namespace Turbine.Client.Json
{
    public class BuildMapVersionJsonFormat : JsonObjectFormat<BuildMapVersion>
    {
        private const string VersionProperty = "version";
        private readonly string[] IdProperties = new string[] { "id" };
        private readonly string[] EnvironmentProperties = new string[] { "environment", "env" };
        private readonly string[] ContentIdProperties = new string[] { "contentId" };
        private readonly string[] DescriptionProperties = new string[] { "description", "note" };
        /// <summary>
        /// The lookup uses these names exactly as listed, which is why both "isEnabled" and
        /// "isenabled" appear.
        /// </summary>
        private readonly string[] EnabledProperties = new string[] { "enabled", "isEnabled", "isenabled" };
        private readonly string[] FlagsProperties = new string[] { "flags" };

        public BuildMapVersionJsonFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices)
        {
        }
        public BuildMapVersionJsonFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices)
        {
        }
        
        public override BuildMapVersion Read(ISerializationContext context, JObject jObject)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            var id = jObject.GetFirstPropertyWithValue(IdProperties);
            var environment = jObject.GetFirstPropertyWithValue(EnvironmentProperties);
            var note = jObject.GetFirstPropertyWithValue(DescriptionProperties);
            var contentId = jObject.GetFirstPropertyWithValue(ContentIdProperties);
            var enabled = jObject.GetFirstPropertyWithValue(EnabledProperties);

            // A missing or empty value means enabled. Otherwise bool.Parse ignores case, so
            // "False" gives false, and text such as "yes" throws FormatException.
            var isEnabled = string.IsNullOrEmpty(enabled) || bool.Parse(enabled);

            var flags = jObject.GetFirstPropertyWithValue(FlagsProperties);
            // Enum.Parse accepts member names, comma-separated names or numbers, and throws on any
            // unknown name. This matches the text that Flags.ToString() writes.
            var versionFlags = string.IsNullOrEmpty(flags) ? BuildMapVersionFlags.None : (BuildMapVersionFlags)Enum.Parse(typeof(BuildMapVersionFlags), flags);

            return new BuildMapVersion(id, environment, contentId, note, isEnabled, versionFlags);
        }
        public override void Write(ISerializationContext context, JObject jObject, BuildMapVersion instance)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            jObject[IdProperties.First()] = instance.Id;
            jObject[EnvironmentProperties.First()] = instance.Environment;
            jObject[ContentIdProperties.First()] = instance.ContentId;
            jObject[DescriptionProperties.First()] = instance.Description;
            // IsEnabled is written as a JSON boolean, while Flags is written as text.
            jObject[EnabledProperties.First()] = instance.IsEnabled;
            jObject[FlagsProperties.First()] = instance.Flags.ToString();
        }
    }
}
