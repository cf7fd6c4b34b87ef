using System.Collections.Generic;

using Newtonsoft.Json;

namespace Turbine.StaticResources
{
    /// <summary>
    /// This is one file entry in the compiler's JSON manifest. Size is an int here, while the
    /// database entry stores a long.
    /// </summary>
    public class StaticResourceFileInfo
    {
        #region Json Properties

        /// <summary>
        /// When specified, denotes that this instance is expected to be output in the specified location(s)
        /// </summary>
        /// <value>The build output target.</value>
        [JsonProperty("buildOutput")]
        public IList<BuildOutputTarget> BuildOutput { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the SH a1 hash.
        /// </summary>
        /// <value>The SH a1 hash.</value>
        [JsonProperty("sha")]
        public string SHA { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        [JsonProperty("size")]
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [JsonProperty("version")]
        public string Version { get; set; }

        #endregion
    }
}
