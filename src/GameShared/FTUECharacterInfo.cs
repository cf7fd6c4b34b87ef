/*
 * Holds a character's name, image and icon strings, each read from the worksheet column named in
 * its WorksheetField attribute and serialized to JSON.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FTUECharacterInfo : StaticDataObject, ICharacterInfo
    {
        [JsonProperty][WorksheetField("Name")] public string Name { get; set; }
        [JsonProperty][WorksheetField("Image")]public string Image { get; set; }
        [JsonProperty][WorksheetField("Icon")]public string Icon { get; set; }
    }
}
