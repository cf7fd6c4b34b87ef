/*
 * Typed get and set helpers for XmlElement attributes. Each GetAttributeAs getter first reads the
 * attribute as a string, and GetAttribute returns an empty string when the attribute is absent, so
 * missing and empty values are treated alike. Each getter then returns its default, as it also
 * does when parsing fails; the DateTime getter is the exception and throws on a malformed value.
 * SetNonDefaultAttribute writes only values that differ from a default, so a getter given the same
 * default restores the value either way.
 */
using System;
using System.Globalization;
using System.Xml;

using static Turbine.Guard;
namespace Turbine.Xml
{
	public static class XmlElementExtensions
	{
		/// <summary>
		/// Returns the first listed attribute that is present, in argument order, even if its value
		/// is empty, and returns null only when none is present. With names ("Name", "Id") and only
		/// Id="7" on the element, the result is "7".
		/// </summary>
		public static string GetFirstAttributeWithValue(this XmlElement element, params string[] attributeNames)
		{
			Argument.IsNotNull(element, nameof(element));

			foreach (var name in attributeNames)
				if (element.HasAttribute(name))
					return element.GetAttribute(name);

			return null;
		}

		public static string GetAttributeAsString(this XmlElement element, string attribute, string defaultValue = "")
		{
			Argument.IsNotNull(element, nameof(element));

			// A missing attribute and an empty one both give defaultValue, so the result is empty
			// only if the default is.
			var value = element.GetAttribute(attribute);
			if (!string.IsNullOrEmpty(value))
				return value;

			return defaultValue;
		}

		public static Guid GetAttributeAsGuid(this XmlElement element, string attribute, Guid? defaultValue = null)
		{
			Argument.IsNotNull(element, nameof(element));

			string str = element.GetAttribute(attribute);

			if (Guid.TryParse(str, out var value))
				return value;

			// A missing, empty or malformed value falls back to defaultValue. A null default gives
			// Guid.Empty.
			if (defaultValue.HasValue)
				return defaultValue.Value;

			return Guid.Empty;
		}

		public static Uri GetAttributeAsUri(this XmlElement element, string attribute, Uri defaultValue = null)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);
			Uri value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// Only absolute URIs are accepted. A relative value such as "docs/a.xml" fails
				// TryCreate, and the default is returned instead of the overwritten out value.
				if (Uri.TryCreate(str, UriKind.Absolute, out value))
					return value;
			}

			return defaultValue;
		}

		public static DateTime GetAttributeAsDateTime(this XmlElement element, string attribute, DateTime? defaultValue = null)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			// Parsing uses the invariant culture, so a stored date reads the same whatever the
			// current culture.
			DateTime value = defaultValue != null ? defaultValue.Value : DateTime.MinValue;
			// A missing or empty attribute skips parsing and keeps defaultValue, or
			// DateTime.MinValue when no default is given.
			if (!string.IsNullOrEmpty(str))
			{
				// Unlike the numeric getters, this throws FormatException on a malformed date
				// instead of returning the default.
				value = DateTime.Parse(str, CultureInfo.InvariantCulture);
			}

			return value;
		}

		/// <summary>
		/// This and the integer getters below parse with the current culture. A value out of range,
		/// such as "200" for sbyte, gives the default.
		/// </summary>
		public static sbyte GetAttributeAsInt8(this XmlElement element, string attribute, sbyte defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			sbyte value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// TryParse sets value to 0 on failure, so the default is returned explicitly below
				// rather than through value. With no NumberStyles given, a sign and surrounding
				// whitespace are allowed, so " -5 " gives -5.
				if (sbyte.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static byte GetAttributeAsUInt8(this XmlElement element, string attribute, byte defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			byte value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// Unsigned: "-1" fails to parse and gives the default, as does "256", which
				// exceeds the byte range.
				if (byte.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static short GetAttributeAsInt16(this XmlElement element, string attribute, short defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			short value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				if (short.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static ushort GetAttributeAsUInt16(this XmlElement element, string attribute, ushort defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			ushort value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// The range is 0 to 65535, so "70000" gives the default.
				if (ushort.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static int GetAttributeAsInt32(this XmlElement element, string attribute, int defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			int value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// A fraction such as "1.5" is not an integer under the default integer style, so
				// it gives the default rather than 1.
				if (int.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static uint GetAttributeAsUInt32(this XmlElement element, string attribute, uint defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			uint value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				if (uint.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static long GetAttributeAsInt64(this XmlElement element, string attribute, long defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			long value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				if (long.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static ulong GetAttributeAsUInt64(this XmlElement element, string attribute, ulong defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			ulong value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// Any negative value, or one above ulong.MaxValue, gives the default.
				if (ulong.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		/// <summary>
		/// This and the double and decimal getters below parse with the invariant culture, so the
		/// decimal separator is always a period, whatever the current culture.
		/// </summary>
		public static float GetAttributeAsSingle(this XmlElement element, string attribute, float defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			float value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// Float with AllowThousands accepts exponents and group separators: "1,234.5"
				// gives 1234.5, and "1e3" gives 1000.
				if (float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
					return value;
			}

			return defaultValue;
		}

		public static double GetAttributeAsDouble(this XmlElement element, string attribute, double defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			double value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// A value written with a comma decimal separator, such as "1,5", is read with the
				// comma as a group separator and gives 15, not 1.5.
				if (double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
					return value;
			}

			return defaultValue;
		}

		public static decimal GetAttributeAsDecimal(this XmlElement element, string attribute, decimal defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);

			decimal value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// NumberStyles.Number allows group separators and a decimal point but no exponent,
				// so "1e3" gives the default while "1,000.25" parses.
				if (decimal.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
					return value;
			}

			return defaultValue;
		}

		public static bool GetAttributeAsBool(this XmlElement element, string attribute, bool defaultValue = false)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);
			bool value = defaultValue;
			if (!string.IsNullOrEmpty(str))
			{
				// bool.TryParse accepts only "true" or "false", in any case and with surrounding
				// whitespace. "1" or "yes" gives the default.
				if (bool.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		public static bool? GetAttributeAsNullableBool(this XmlElement element, string attribute, bool? defaultValue = null)
		{
			Argument.IsNotNull(element, nameof(element));

			var str = element.GetAttribute(attribute);
			bool value;
			if (!string.IsNullOrEmpty(str))
			{
				// Any missing or unparsable value returns defaultValue, which is null unless the
				// caller passes one, so absence can be told apart from false.
				if (bool.TryParse(str, out value))
					return value;
			}

			return defaultValue;
		}

		/// <summary>
		/// The integer SetAttribute overloads format with the current culture, so values are read
		/// back reliably only under the same culture; float, double and decimal use the invariant
		/// culture.
		/// </summary>
		public static void SetAttribute(this XmlElement element, string attribute, sbyte value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, byte value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, short value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, ushort value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, int value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, uint value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, long value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, ulong value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetAttribute(this XmlElement element, string attribute, float value)
		{
			Argument.IsNotNull(element, nameof(element));

			// Invariant formatting here matches the invariant parsing in GetAttributeAsSingle, so
			// 1.5 is written as "1.5" whatever the culture.
			element.SetAttribute(attribute, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetAttribute(this XmlElement element, string attribute, double value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetAttribute(this XmlElement element, string attribute, decimal value)
		{
			Argument.IsNotNull(element, nameof(element));

			element.SetAttribute(attribute, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetAttribute(this XmlElement element, string attribute, bool value)
		{
			Argument.IsNotNull(element, nameof(element));

			// bool.ToString writes "True" or "False", which GetAttributeAsBool reads back because
			// parsing ignores case.
			element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, string value, string defaultValue = null)
		{
			Argument.IsNotNull(element, nameof(element));

			// A null or empty value, or one equal to the default, is skipped. An attribute already
			// on the element is left as it was, not removed.
			if (!string.IsNullOrEmpty(value) && value != defaultValue)
				element.SetAttribute(attribute, value);
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, sbyte value, sbyte defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			// Nothing is written when the value equals the default, so the reader must use the
			// same default. Writing 0 with default 0 leaves no attribute, and GetAttributeAsInt8
			// with default 0 then returns 0.
			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, byte value, byte defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, short value, short defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, ushort value, ushort defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, int value, int defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, uint value, uint defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, long value, long defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, ulong value, ulong defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, float value, float defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			// The comparison is exact, so a computed value that differs from the default only in
			// its last bit is still written.
			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, double value, double defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, decimal value, decimal defaultValue = 0)
		{
			Argument.IsNotNull(element, nameof(element));

			// Decimal equality ignores trailing zeros, so 1.0 with a default of 1 is not written.
			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetNonDefaultAttribute(this XmlElement element, string attribute, bool value, bool defaultValue = false)
		{
			Argument.IsNotNull(element, nameof(element));

			// With the false default, this writes "True" only for true, which GetAttributeAsBool
			// with default false reads back unchanged.
			if (value != defaultValue)
				element.SetAttribute(attribute, value.ToString());
		}
	}
}
