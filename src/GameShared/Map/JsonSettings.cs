using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared.Map
{
    /// <summary>
    /// Map json settings.
    /// </summary>
    public static class JsonSettings
    {
        /// <summary>
        /// List of all custom converters.
        /// <seealso cref="MapObjectConverter"/>
        /// <seealso cref="RStarTreeNodeConverter"/>
        /// <seealso cref="RStarTreeConverter"/>
        /// <seealso cref="RStarLeafDataConverter"/>
        /// <seealso cref="HierarchicalRStarLeafConverter"/>
        /// </summary>
        private static IList<JsonConverter> CUSTOM_CONVERTERS = new List<JsonConverter>()
        {
            new MapObjectConverter(),
            new RStarTreeNodeConverter(),
            new RStarTreeConverter(),
            new RStarLeafDataConverter(),
            new HierarchicalRStarLeafConverter()
        };

        /// <summary>
        /// Compact json serialization settings
        /// </summary>
        public static JsonSerializerSettings CompactSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.None,
            Converters = CUSTOM_CONVERTERS
        };
    }
}
