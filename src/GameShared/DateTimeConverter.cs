using System;
using System.Globalization;

using Newtonsoft.Json;

namespace GameShared
{
    public class DateTimeConverter : Newtonsoft.Json.Converters.IsoDateTimeConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only string tokens bound for DateTime take the trimming path; everything else goes
            // straight to the base converter.
            if (reader.TokenType == JsonToken.String && objectType == typeof(DateTime))
            {
                string expectedString = reader.Value.ToString();
                // At least 29 characters ending in Z means 19 for date and time, a dot, eight or
                // more fraction digits and the Z.
                if (!string.IsNullOrEmpty(expectedString) && expectedString.Length >= 29 && expectedString[expectedString.Length - 1] == 'Z')
                {
                    DateTime returnDate;

                    // the C++ serializer for the json dates outputs the correct ISO string format, however, the number of ticks is sometimes much larger than ISO
                    // required (>7) so the Parse method fails for ticks that are too long. C++ should be updated to output valid ISO dates with max 7 ticks.
                    var substring = string.Format("{0}Z", expectedString.Substring(0, 26));
                    // The first 26 characters keep six fraction digits, so anything finer than a
                    // microsecond is dropped before parsing.
                    if (DateTime.TryParseExact(substring, "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK", Culture, DateTimeStyles,
                        out returnDate))
                    {
                        return returnDate;
                    }
                }
            }

            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (Exception e)
            {
                // Base parse errors are rethrown with the raw token text attached.
                throw new Exception("Failed to convert '" + reader.Value.ToString() + "' to DateTime", e);
            }
        }
    }
}
