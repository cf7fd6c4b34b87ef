using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Turbine.StaticResources
{
    /// <summary>
    /// Defines a static resource group, outputted to the manifest file.
    /// </summary>
    public class StaticResourceGroup
    {
        /// <summary>
        /// When specified, denotes that this instance is expected to be output in the specified location(s)
        /// </summary>
        /// <value>The build output target.</value>
        [JsonProperty("buildOutput")]
        public IList<BuildOutputTarget> BuildOutput { get; set; }

        /// <summary>
        /// The group hash, a32bit sha1 hash of all of the files in the group.
        /// </summary>
        /// <value>The hash.</value>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// A list of all the static resource files exposed by this group.
        /// </summary>
        /// <value>The files.</value>
        [JsonProperty("files")]
        public IList<StaticResourceFileInfo> Files { get; set; }

        /// <summary>
        /// Gets or sets the name of the optional, fully qualified .NET type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        [JsonProperty("priority")]
        public int Priority { get; set; }
    }
}
