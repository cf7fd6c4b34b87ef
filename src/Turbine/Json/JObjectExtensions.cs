/*
 * Reads named properties from a Newtonsoft JObject and converts them to strings, absolute URIs,
 * dates, signed and unsigned integers of each width, floating-point and decimal numbers, and
 * booleans, giving a caller-supplied default whenever conversion is not possible. Each typed
 * getter follows the same path: it indexes the object by name, casts the token to a string, treats
 * null or empty as missing, then tries to parse. The methods share no state and can be called in
 * any order. GetFirstPropertyWithValue instead walks a list of candidate names and stops at the
 * first one present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Turbine.Json
{
    /// <summary>
    /// Typed lookups on a JObject that fall back to a default instead of throwing when a value is
    /// missing, empty or unparsable.
    /// </summary>
    public static class JObjectExtensions
    {
        /// <summary>
        /// Returns the value of the first listed name that exists, even if that value is null or
        /// empty; later names are not tried then. Returns null if none match.
        /// </summary>
        public static string GetFirstPropertyWithValue(this JObject jObject, params string[] propertyNames)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            // Viewed through IDictionary so TryGetValue does an exact, case-sensitive name match.
            IDictionary<string, JToken> data = jObject;

            // With an empty name list the loop never runs and null is returned; for names "id"
            // then "key" where only "key" exists, the value of "key" is returned.
            foreach (string propertyName in propertyNames)
            {
                JToken token;

                if (data.TryGetValue(propertyName, out token))
                {
                    // The explicit cast turns a JSON number 5 into the string "5" and a JSON null
                    // into a null string.
                    return (string)token;
                }
            }

            return default(string);
        }

        public static string GetValueAsString(this JObject jObject, string value, string defaultValue = "")
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            // A missing property gives a null token, which casts to a null string rather than
            // throwing.
            string stringValue = (string)jObject[value];

            // Both a missing value and an empty string yield the default.
            if (!string.IsNullOrEmpty(stringValue))
            {
                // Whitespace such as "  " is not empty, so it is returned unchanged rather than
                // replaced by the default.
                return stringValue;
            }

            return defaultValue;
        }
        
        public static Uri GetValueAsUri(this JObject jObject, string value, Uri defaultValue = null)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            // TryCreate overwrites validValue with null when it fails, so the fallback path
            // returns defaultValue itself rather than validValue.
            Uri validValue = defaultValue;

            // Only absolute URIs count; a relative one such as "a/b" falls back to the default.
            if (!string.IsNullOrEmpty(stringValue) && Uri.TryCreate(stringValue, UriKind.Absolute, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static DateTime GetValueAsDateTime(this JObject jObject, string value, DateTime? defaultValue = null)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            // With no default given, a missing value yields DateTime.MinValue.
            DateTime validValue = defaultValue != null ? defaultValue.Value : DateTime.MinValue;

            DateTime parsedValue;

            // DateTime.TryParse without a format or culture follows the machine's current culture,
            // so the same day-and-month string can parse differently or fail on another machine.
            if (!string.IsNullOrEmpty(stringValue) && DateTime.TryParse(stringValue, out parsedValue))
            {
                // A non-empty string that is not a date keeps the default.
                validValue = parsedValue;
            }

            return validValue;
        }

        public static sbyte GetValueAsInt8(this JObject jObject, string value, sbyte defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            // The out argument is reset to 0 when TryParse fails, which is why the fallback
            // returns defaultValue and not validValue: with a default of 7 and the text "abc",
            // validValue ends as 0 but the method returns 7. Every numeric getter below relies on
            // the same ordering.
            sbyte validValue = defaultValue;

            // TryParse uses the current culture; an out-of-range value such as "200" fails and
            // gives the default.
            if (!string.IsNullOrEmpty(stringValue) && sbyte.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static byte GetValueAsUInt8(this JObject jObject, string value, byte defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            byte validValue = defaultValue;

            // Negative or over-255 values such as "-1" or "256" fail and return the default.
            if (!string.IsNullOrEmpty(stringValue) && byte.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static short GetValueAsInt16(this JObject jObject, string value, short defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            short validValue = defaultValue;

            // Integer parsing allows surrounding whitespace and a leading sign but no group
            // separators or decimal point, so " -12 " gives -12 while "1,000" or "3.5" give the
            // default.
            if (!string.IsNullOrEmpty(stringValue) && short.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static ushort GetValueAsUInt16(this JObject jObject, string value, ushort defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            ushort validValue = defaultValue;

            // "65536" is one past ushort.MaxValue, so it fails and returns the default.
            if (!string.IsNullOrEmpty(stringValue) && ushort.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static int GetValueAsInt32(this JObject jObject, string value, int defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            int validValue = defaultValue;

            // "2147483648" is one past int.MaxValue and falls back to the default instead of
            // overflowing.
            if (!string.IsNullOrEmpty(stringValue) && int.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static uint GetValueAsUInt32(this JObject jObject, string value, uint defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            uint validValue = defaultValue;

            // Any negative text such as "-5" fails for an unsigned type and yields the default.
            if (!string.IsNullOrEmpty(stringValue) && uint.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static long GetValueAsInt64(this JObject jObject, string value, long defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            long validValue = defaultValue;

            // An exponent form such as "1e3" is not allowed under integer parsing, so it yields
            // the default even though the value would fit.
            if (!string.IsNullOrEmpty(stringValue) && long.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static ulong GetValueAsUInt64(this JObject jObject, string value, ulong defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            ulong validValue = defaultValue;

            // Accepts values up to 18446744073709551615; anything larger or negative returns the
            // default.
            if (!string.IsNullOrEmpty(stringValue) && ulong.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static float GetValueAsSingle(this JObject jObject, string value, float defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            float validValue = defaultValue;

            // The invariant culture fixes '.' as the decimal point and ',' as a group separator on
            // every machine, so "1,234.5" gives 1234.5 and "1e3" gives 1000, while "1,5" gives 15
            // because the comma is read as grouping.
            if (!string.IsNullOrEmpty(stringValue) && float.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static double GetValueAsDouble(this JObject jObject, string value, double defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            double validValue = defaultValue;

            // Uses the same styles and culture as GetValueAsSingle; only the precision of the
            // result differs.
            if (!string.IsNullOrEmpty(stringValue) && double.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static decimal GetValueAsDecimal(this JObject jObject, string value, decimal defaultValue = 0)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            decimal validValue = defaultValue;

            // NumberStyles.Number allows a sign, a decimal point and group separators but no
            // exponent, so "1,234.50" gives 1234.50 while "1e3", which GetValueAsDouble accepts,
            // returns the default here.
            if (!string.IsNullOrEmpty(stringValue) && decimal.TryParse(stringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out validValue))
            {
                return validValue;
            }

            return defaultValue;
        }

        public static bool GetValueAsBool(this JObject jObject, string value, bool defaultValue = false)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            bool validValue = defaultValue;

            // Only "true" or "false" in any casing parse; "1" or "yes" give the default.
            if (!string.IsNullOrEmpty(stringValue) && bool.TryParse(stringValue, out validValue))
            {
                // bool.TryParse also ignores surrounding whitespace, so " True " gives true.
                return validValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike GetValueAsBool, a missing or unparsable value can come back as null.
        /// </summary>
        public static bool? GetValueAsNullableBool(this JObject jObject, string value, bool? defaultValue = null)
        {
            Guard.Argument.IsNotNull(jObject, nameof(jObject));

            string stringValue = (string)jObject[value];
            // Left unassigned because it is read only after TryParse has succeeded and set it.
            bool validValue;

            if (!string.IsNullOrEmpty(stringValue) && bool.TryParse(stringValue, out validValue))
            {
                return validValue;
            }

            // With defaultValue left at null, both a missing property and text such as "yes" come
            // back as null, so a caller can tell an absent or unreadable flag apart from an
            // explicit false.
            return defaultValue;
        }
    }
}
