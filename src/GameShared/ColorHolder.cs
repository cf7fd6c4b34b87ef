/*
 * Holds one RGBA color as four integers, read either from four worksheet columns or from JSON.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class ColorHolder
    {
        [JsonProperty]
        public int red { get; private set; }

        [JsonProperty]
        public int green { get; private set; }

        [JsonProperty]
        public int blue { get; private set; }

        [JsonProperty]
        public int alpha { get; private set; }

        /// <summary>
        /// Leaves all four channels at 0; this is the constructor JSON deserialization uses.
        /// </summary>
        public ColorHolder()
        {    
        }

        public ColorHolder(WorksheetReader reader, string[] propertyNames)
        {
            // The names are used by position as red, green, blue, alpha, so exactly four are
            // required.
            Turbine.Guard.Argument.IsTrue(propertyNames.Length == 4, "propertynames", "Expected four column names for color entry in worksheet");

            int propertyIndex = 0;
            this.red = reader.GetInt(propertyNames[propertyIndex++], 0);
            this.green = reader.GetInt(propertyNames[propertyIndex++], 0);
            this.blue = reader.GetInt(propertyNames[propertyIndex++], 0);
            this.alpha = reader.GetInt(propertyNames[propertyIndex++], 0);
        }
    }
}
