/*
 * Defines a static-data row whose Name, Icon and SlotNumber are filled from worksheet columns and
 * serialized only because they carry JsonProperty; its Verify and ReadFromExcelWorksheet overrides
 * just call the base versions.
 */
using Newtonsoft.Json;

namespace GameShared
{
    /// <summary>
    /// An equipment slot row from the "Slots" sheet.
    /// </summary>
    [JsonObject (MemberSerialization.OptIn)]
    public class EquipmentSlot : StaticDataObject
    {
        public EquipmentSlot()
        {
        }

        [JsonProperty]
        [WorksheetField()]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField()]
        public string Icon { get; private set; }

        /// <summary>
        /// The sheet column is matched by the header "Slot Number", not by the property name.
        /// </summary>
        [JsonProperty]
        [WorksheetField("Slot Number")]
        public int SlotNumber { get; private set; }

        public override string MainSheet 
        {
            get { 
                return "Slots";
            }
        }

        public override void Verify (ErrorCollector ec)
        {
            base.Verify (ec);
        }

        public override void ReadFromExcelWorksheet (WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet (reader, ec);
        }
    }
}
