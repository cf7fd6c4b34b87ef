/*
 * Converts long, int, double, float and string to and from JSON string tokens, so numbers travel
 * as quoted text. Reading casts the token value to string, so it expects a string token, and then
 * parses it by the requested type; writing calls ToString on the value. Doubles and floats use the
 * invariant culture in both directions, so the decimal separator is always '.', while long and int
 * use the current culture. Any other type throws NotSupportedException.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace GameShared
{
    public class ItemToStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(long) || objectType == typeof(double)
                || objectType == typeof(string) || objectType == typeof(int) ||
                objectType == typeof(float))
                return true;

            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token gives a null string: it is returned as-is for string, but makes the
            // numeric Parse calls throw.
            var value = (string)reader.Value;

            if (objectType == typeof(long))
                return Int64.Parse(value);
            else if (objectType == typeof(double))
                return Double.Parse(value, CultureInfo.InvariantCulture);
            else if (objectType == typeof(string))
                return value;
            else if (objectType == typeof(int))
                return Int32.Parse(value);
            else if (objectType == typeof(float))
                return Single.Parse(value, CultureInfo.InvariantCulture);

            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if(value is long)
                writer.WriteValue(((long)value).ToString());
            else if (value is double)
                writer.WriteValue(((double)value).ToString(CultureInfo.InvariantCulture));
            else if (value is string)
                writer.WriteValue(((string)value).ToString());
            else if (value is int)
                writer.WriteValue(((int)value).ToString());
            else if (value is float)
                writer.WriteValue(((float)value).ToString(CultureInfo.InvariantCulture));
            else
                throw new NotSupportedException();
        }
    }
}
