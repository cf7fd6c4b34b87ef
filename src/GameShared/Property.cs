/*
 * Defines a property's display data (name, description, icon and percentage flag) and its buff
 * source type, read from the Properties sheet.
 */
using Newtonsoft.Json;
using Turbine;
using System;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptOut)]
    [WorksheetExtraHeaders(new string[] { BUFF_SOURCE })]
    public class Property : StaticDataObject
    {
        // Extra column that ReadFromExcelWorksheet reads by hand instead of through a
        // WorksheetField attribute.
        private const string BUFF_SOURCE = "BuffSource";

        public Property()
        {
        }

        [JsonProperty]
        [WorksheetField(null, false)]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField(null, false)]
        public string Description { get; private set; }

        [JsonProperty]
        public PropertyBuffSourceType BuffSource { get; private set; }

        [JsonProperty]
        [WorksheetField(null, false)]
        public string Icon { get; private set; }

        [JsonProperty]
        [WorksheetField(null, false)]
        public bool Percentage { get; private set; }

        public override string MainSheet
        {
            get
            {
                return "Properties";
            }
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            // An empty BuffSource cell maps to PropertyBuffSourceType.Invalid. Any other text must
            // be an exact, case-sensitive member name, or Enum.Parse throws.
            if (reader.GetString(BUFF_SOURCE, "").Equals(""))
            {
                BuffSource = PropertyBuffSourceType.Invalid;
            }
            else
            {
                BuffSource = (PropertyBuffSourceType)Enum.Parse(typeof(PropertyBuffSourceType), reader.GetString(BUFF_SOURCE, ""));
            }
        }
    }
}
