/*
 * Json.NET converter that maps SortOrder to and from the strings "ASC" and "DESC". Writing uses
 * upper case. Reading ignores case under the current culture, so "asc", "Asc" and "ASC" all give
 * Ascending. Any other enum value or string raises JsonException.
 */
namespace Turbine.Mgp.Converters
{
    using Newtonsoft.Json;
    using System;

    public class SortOrderConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            SortOrder sq = (SortOrder)value;

            switch (sq)
            {
                case SortOrder.Ascending:
                    writer.WriteValue("ASC");
                    break;

                case SortOrder.Descending:
                    writer.WriteValue("DESC");
                    break;

                // This is reached by values outside the two members, for example a cast integer
                // such as (SortOrder)5.
                default:
                    throw new JsonException($"Unexpected SortOrder value \"{sq}\".");
            }
        }

        /********************************************************************/

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The token's value is read as a string, so a non-string token fails here or in the
            // comparisons below rather than being mapped.
            string valueString = (string)reader.Value;

            if (valueString.Equals("asc", StringComparison.CurrentCultureIgnoreCase))
            {
                return SortOrder.Ascending;
            }

            if (valueString.Equals("desc", StringComparison.CurrentCultureIgnoreCase))
            {
                return SortOrder.Descending;
            }

            throw new JsonException($"Unexpected SortOrder value \"{valueString}\".");
        }

        /********************************************************************/

        public override bool CanConvert(Type objectType)
        {
            // Only the exact SortOrder type matches. Other types, including SortOrder?, return
            // false.
            return objectType == typeof(SortOrder);
        }
    }
}
