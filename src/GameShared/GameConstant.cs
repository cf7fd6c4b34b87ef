/*
 * Holds one named numeric or text constant read from the "Constants" sheet. Value is serialized
 * even when it is 0, while Verify and ReadFromExcelWorksheet only defer to the base class.
 */
using System;

using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject (MemberSerialization.OptIn)]
    public class GameConstant : StaticDataObject
    {
        public GameConstant()
        {
        }

        [JsonProperty (DefaultValueHandling = DefaultValueHandling.Include)]
        [WorksheetField()]
        public float Value { get; private set; }

		[JsonProperty ("StringValue")]
		[WorksheetField()]
		public String StringValue { get; private set; }

        /// <summary>
        /// Points the worksheet import for constants at the "Constants" sheet.
        /// </summary>
        public override string MainSheet 
        {
            get { 
                return "Constants";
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
