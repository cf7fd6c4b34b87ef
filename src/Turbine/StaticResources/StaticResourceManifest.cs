using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Turbine.StaticResources
{
    /// <summary>
    /// Defines an output manifest from the resource compiler which can be used to build a
    /// suitable runtime <see cref="StaticResourceRepository"/>.
    /// </summary>
    public class StaticResourceManifest
    {
        /// <summary>
        /// Gets or sets the resource groups.
        /// </summary>
        /// <value>
        /// The resource groups.
        /// </value>
        [JsonProperty("resourceGroups")]
        public IDictionary<string, StaticResourceGroup> ResourceGroups { get; set; }
            = new Dictionary<string, StaticResourceGroup>();
    }
}
