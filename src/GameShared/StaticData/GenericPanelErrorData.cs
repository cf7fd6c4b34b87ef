/*
 * Static data row naming, by data id, the panel to show for an error.
 */
using GameShared.Error;
using Newtonsoft.Json;

namespace GameShared.StaticData
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GenericPanelErrorData : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField]
        public DataID PanelID { get; private set; }
    }
}
