/*
 * Holds one row of the "Wishes" sheet: a value progression ID plus per-step cost and value
 * increases, all filled from worksheet columns. Verify and ReadFromExcelWorksheet add nothing
 * beyond the base implementations.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ShrineWish : StaticDataObject, IStaticDataObject
    {
        [JsonProperty]
        [WorksheetField("Value Progression")]
        public DataID ValueProgression { get; private set; }

        [JsonProperty]
        [WorksheetField("Cost Step Increase")]
        public int CostStepIncrease { get; private set; }

        [JsonProperty]
        [WorksheetField("Value Step Increase")]
        public int ValueStepIncrease { get; private set; }

        public override string MainSheet { get { return "Wishes"; } }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
        }
    }
}
