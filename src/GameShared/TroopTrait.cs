/*
 * Describes a troop trait by name, description and icon, read from the Traits sheet.
 */
using Newtonsoft.Json;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TroopTrait : StaticDataObject
    {
        [JsonProperty][WorksheetField] public string Name { get; set; }
        [JsonProperty][WorksheetField] public string Description { get; set; }
        [JsonProperty][WorksheetField] public string Icon { get; set; }

        /// <summary>
        /// Names the sheet that this object's rows are read from.
        /// </summary>
        public override string MainSheet
        {
            get { return "Traits"; }
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }
    }
}
