/*
 * Describes one map marker: its name, sprite and prefab, and whether it is the default and whether
 * it is selectable. Each value is read from a worksheet column.
 */
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapMarker : StaticDataObject
    {
        [JsonProperty][WorksheetField] public string Name { get; private set; }
        /// <summary>
        /// MapMarkerTable requires exactly one row with this flag set.
        /// </summary>
        [JsonProperty][WorksheetField("Default")] public bool Default { get; private set; }
        [JsonProperty][WorksheetField("Selectable")] public bool Selectable { get; private set; }
        [JsonProperty][WorksheetField("Sprite")] public string Sprite { get; private set; }

        [AssetBundle("GeneratedMapMarkers")] 
        [JsonProperty][WorksheetField("Prefab")] public string Prefab { get; private set; }
    }
}
