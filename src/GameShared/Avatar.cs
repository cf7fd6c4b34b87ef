/*
 * Describes one avatar as static data. Each tagged property is read from a worksheet column and
 * written to JSON, and its private setter keeps it from being changed from outside. AvatarTable
 * relies on Value being unique across avatars and on exactly one avatar having Default set.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// Defines the static data needed for an avatar
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class Avatar : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField]
        public string Name { get; private set; }
        [JsonProperty]
        [WorksheetField]
        public string Description { get; private set; }
        [JsonProperty]
        [WorksheetField]
        public bool Default { get; private set; }
        /// <summary>
        /// Marks the avatar whose DID AvatarTable returns when a saved value matches no avatar.
        /// </summary>
        [JsonProperty]
        [WorksheetField("Saved Value")]
        public int Value { get; private set; }
        [JsonProperty]
        [WorksheetField("Sort Order")]
        public int SortOrder { get; private set; }
        [JsonProperty]
        [WorksheetField("Icon")]
        public string Icon { get; private set; }
        [JsonProperty]
        [WorksheetField("Portrait")]
        public string Portrait { get; private set; }
        [AssetBundle("GeneratedAvatarPrefabs")]
        [JsonProperty]
        [WorksheetField("Prefab")]
        public string Prefab { get; private set; }
        [JsonProperty]
        [WorksheetField("Deprecated")]
        public bool Deprecated { get; private set; }
        [JsonProperty]
        [WorksheetField("Uses Female Titles")]
        public bool UsesFemaleTitles { get; private set; }
    }
}
