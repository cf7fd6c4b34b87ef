/*
 * Defines the map layer kinds, serialized to JSON by name. Many later members are aliases that
 * reuse the numeric value of a base member, so an alias and its base member compare equal.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    /// <summary>
    /// Serialized by name. Unknown is last, so the value of every other member stays the same.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum MapLayerType
    {
        Terrain,
        Deco,
        Poi,
        March,
        Npc,
        Camp,
        Player,
        Resource,
        Unknown,
        Artifacts,
        BIOME,
        BossNpcs,
        /// <summary>
        /// Each alias takes the value of the member it names instead of continuing the count, so
        /// AoIVisuals, Keep and Owner all equal Player (6).
        /// </summary>
        AoIVisuals = Player,
        Deco_Persistent = Deco,
        Decoration = Deco,
        Decorator = Deco,
        DynamicMarches = March,
        Keep = Player,
        MARCH = March,
        Marches = March,
        MonsterCamp = Npc,
        MonsterCamps = Npc,
        NPC = Npc,
        NormalNpcs = Npc,
        OtherPlayers = Player,
        Owner = Player,
        POI = Poi,
        PlayerCamp = Camp,
        PlayerKeep = Player,
        Poi_Persistent = Poi,
        ResourceNodes = Resource,
        SeatOfPower = Poi,
    }
}
