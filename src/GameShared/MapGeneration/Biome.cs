/*
 * Biome kinds, read from and written to JSON by member name instead of by integer value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GameShared.MapGeneration
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Biome
    {
        Water,

        FarNorth,

        North,

        Dorne,

        Crownlands,

        Beach,
    }
}
