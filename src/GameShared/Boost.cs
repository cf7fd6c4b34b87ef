/*
 * Describes one boost read from worksheet columns: name, description, icon, an "SoP Incompatible"
 * flag and a Slot. Verify adds a check that Slot is above zero to the base checks.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class Boost : StaticDataObject
    {
        public Boost()
        {
        }

        [JsonProperty]
        [WorksheetField]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Description { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Icon { get; private set; }

        [JsonProperty]
        [WorksheetField("SoP Incompatible")]
        public bool SoPIncompatible { get; private set; }

        [WorksheetField]
        [JsonProperty]
        public int Slot { get; private set; }



        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // A Slot of 0 or any negative number is reported, so the column cannot be left at
            // zero.
            if (this.Slot <= 0)
            {
                ec.Add("Slot is required and must be positive.");
            }
        }
    }

}
