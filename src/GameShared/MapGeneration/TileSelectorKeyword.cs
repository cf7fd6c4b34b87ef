/*
 * Tile selector names, including None, read from and written to JSON as strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GameShared.MapGeneration
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TileSelectorKeyword
    {
        None,

        BasicSelector,

        WaterBiomeNarrowRiverSelector,
    }
}
