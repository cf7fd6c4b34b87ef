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
        AoIVisuals,
        Artifacts,
        BIOME,
        BossNpcs,
        Deco_Persistent,
        Decoration,
        Decorator,
        DynamicMarches,
        Keep,
        MARCH,
        Marches,
        MonsterCamp,
        MonsterCamps,
        NPC,
        NormalNpcs,
        OtherPlayers,
        Owner,
        POI,
        PlayerCamp,
        PlayerKeep,
        Poi_Persistent,
        ResourceNodes,
        SeatOfPower,
    }
}
