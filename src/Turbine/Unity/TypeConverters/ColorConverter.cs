namespace Turbine.Unity.TypeConverters
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;

	using System.Reflection;
	using System.Text.RegularExpressions;
	using Turbine.Collections;
	using UnityEngine;

	/// <summary>
	/// Represents a <see cref="TypeConverter"/> for <see cref="Color"/>.
	/// </summary>
	public class ColorConverter : TypeConverter
	{
		/// <summary>A <see cref="ColorConverter"/> for use by other components in calculating type conversions.</summary>
		public static ColorConverter Default = new ColorConverter();

		/// <summary>
		/// Returns whether this converter can convert an object of the specified source type to the native type of the converter using the specified context. 
		/// </summary>
		/// <returns>
		/// true if an object of the specified type can be converted; otherwise, false, 
		/// </returns>
		/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> object that provides a format context. 
		/// </param>
		/// <param name="sourceType">A <see cref="T:System.Type" />, which represents the type of the source that is being evaluated for conversion. 
		/// </param>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			// Only strings are added here; any other source type is decided by the base converter.
			return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Converts the specified object to the native type of the converter using the specified context. 
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object" /> with the converted value of the specified object. 
		/// </returns>
		/// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context. 
		/// </param>
		/// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />, which holds the cultural environment for this conversion. If the value is null, then a global <see cref="P:System.Globalization.CultureInfo.CurrentCulture" /> is assumed. 
		/// </param>
		/// <param name="value">An <see cref="T:System.Object" /> to convert. 
		/// </param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			// Non-string input is left to the base converter.
			var stringValue = value as string;
			if (stringValue == null) {
				return base.ConvertFrom(context, culture, value);
			}

			// Surrounding whitespace is ignored, so " red " resolves the same as "red".
			stringValue = stringValue.Trim();
			if (stringValue.Length == 0) {
				// An empty or all-whitespace string maps to transparent, which ConvertTo writes
				// back as an empty string.
				return KnownColors.Transparent;
			}

			// Names are looked up before any numeric form, case-insensitively, against the colours
			// exposed by KnownColors.
			var namedColor = GetNamedColor(stringValue);
			if (namedColor != null) {
				return namedColor.Value;
			}

			if (culture == null) {
				culture = CultureInfo.CurrentCulture;
			}

			// Every numeric channel below is parsed through this converter and the given culture.
			var uintConverter = TypeDescriptor.GetConverter(typeof(uint));

			// The rgb(r, g, b) form always uses commas, whatever the culture's list separator.
			// Each channel is a 0-255 byte scaled to 0-1, so 255 becomes 1.0.
			var match = RgbRegex.Match(stringValue);
			if (match.Success) {
				return new Color(
					NormalizedByteMultiplier * (uint)uintConverter.ConvertFromString(context, culture, match.Groups[1].Value),
					NormalizedByteMultiplier * (uint)uintConverter.ConvertFromString(context, culture, match.Groups[2].Value),
					NormalizedByteMultiplier * (uint)uintConverter.ConvertFromString(context, culture, match.Groups[3].Value));
			}

			// In the rgba(r, g, b, a) form, alpha is already a 0-1 float and is not scaled. For
			// example, "rgba(255, 0, 0, 0.5)" is half-transparent red. Alpha is read with the
			// invariant culture, as the regex only accepts a period as the decimal mark.
			match = RgbaRegex.Match(stringValue);
			if (match.Success) {
				var floatConverter = TypeDescriptor.GetConverter(typeof(float));
				return new Color(
					NormalizedByteMultiplier * (uint)uintConverter.ConvertFromString(context, culture, match.Groups[1].Value),
					NormalizedByteMultiplier * (uint)uintConverter.ConvertFromString(context, culture, match.Groups[2].Value),
					NormalizedByteMultiplier * (uint)uintConverter.ConvertFromString(context, culture, match.Groups[3].Value),
					(float)floatConverter.ConvertFromString(context, CultureInfo.InvariantCulture, match.Groups[4].Value));
			}

			// Only the first character of the culture's list separator is used to split the text.
			var listSeparator = culture.TextInfo.ListSeparator[0];
			if (stringValue.IndexOf(listSeparator) == -1) {
				// A name wrapped in matching single or double quotes, such as 'red', is looked up
				// without its quotes.
				if ((stringValue.Length >= 2) && ((stringValue[0] == '\'') || (stringValue[0] == '"')) && (stringValue[0] == stringValue[stringValue.Length - 1])) {
					var colorName = stringValue.Substring(1, stringValue.Length - 2);
					namedColor = GetNamedColor(colorName);
					if (namedColor != null) {
						return namedColor.Value;
					}
				}

				// Hex input is accepted with a prefix: # with 6 or 8 digits, or 0x or &h with 6 or
				// 8 digits. The uint converter reads these prefixes as hex.
				if ((((stringValue.Length == 7) || (stringValue.Length == 9)) && (stringValue[0] == '#'))
					|| (((stringValue.Length == 8) || (stringValue.Length == 10)) && (stringValue.StartsWith("0x") || stringValue.StartsWith("0X")))
					|| (((stringValue.Length == 8) || (stringValue.Length == 10)) && (stringValue.StartsWith("&h") || stringValue.StartsWith("&H")))) {

					// The &h prefix is rewritten to 0x, which keeps the length. This lets the
					// length check below treat both prefixes alike.
					if (stringValue.StartsWith("&h") || stringValue.StartsWith("&H")) {
						stringValue = string.Format("0x{0}", stringValue.Substring(2));
					}

					var intVal = (uint)uintConverter.ConvertFromString(context, culture, stringValue);

					// With 6 digits, alpha is opaque. With 8 digits, the top byte is alpha:
					// "#80FF0000" gives a = 128/255 ≈ 0.5 with red 1.
					var a = 1f;
					if (stringValue.Length > 8) {
						a = ((intVal & 0xff000000) >> 24) * NormalizedByteMultiplier;
					}

					return new Color(((intVal & 0x00ff0000) >> 16) * NormalizedByteMultiplier, ((intVal & 0x0000ff00) >> 8) * NormalizedByteMultiplier, ((intVal & 0x000000ff) >> 0) * NormalizedByteMultiplier, a);
				}
			}

			// What is left is parsed as separator-delimited integers. A component that is not an
			// integer throws from the uint converter.
			var components = stringValue.Split(listSeparator);
			var args = new uint[components.Length];
			for (var i = 0; i < args.Length; ++i) {
				args[i] = (uint)uintConverter.ConvertFromString(context, culture, components[i]);
			}

			switch (args.Length) {
				case 1:
					// A single value is a packed ARGB integer. Unlike the hex path, its alpha
					// comes from the top byte even when that byte is zero.
					return new Color(((args[0] & 0x00ff0000) >> 16) * NormalizedByteMultiplier, ((args[0] & 0x0000ff00) >> 8) * NormalizedByteMultiplier, ((args[0] & 0x000000ff) >> 0) * NormalizedByteMultiplier, ((args[0] & 0xff000000) >> 24) * NormalizedByteMultiplier);
				case 3:
					return new Color(args[0] * NormalizedByteMultiplier, args[1] * NormalizedByteMultiplier, args[2] * NormalizedByteMultiplier);
				case 4:
					// With four values the order is a, r, g, b, so alpha comes first here. This is
					// not the order used by rgba().
					return new Color(args[1] * NormalizedByteMultiplier, args[2] * NormalizedByteMultiplier, args[3] * NormalizedByteMultiplier, args[0] * NormalizedByteMultiplier);
				default:
					// Any other number of components is left to the base converter.
					return base.ConvertFrom(context, culture, value);
			}
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information. 
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object" /> that represents the converted value. 
		/// </returns>
		/// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context. 
		/// </param>
		/// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed; strings are always written with the invariant culture. 
		/// </param>
		/// <param name="value">The <see cref="T:System.Object" /> to convert.
		/// </param>
		/// <param name="destinationType">The Type to convert the value parameter to. 
		/// </param>
		/// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null. 
		/// </exception>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			// destinationType is checked before value, so a null type throws even when value is
			// not a Color.
			Guard.Argument.IsNotNull(destinationType, "destinationType");
			if (!(value is Color)) {
				return base.ConvertTo(context, culture, value, destinationType);
			}

			var color = (Color)value;
			if (destinationType == typeof(string)) {
				// Transparent is written as an empty string, which ConvertFrom reads back as
				// transparent.
				if (color == KnownColors.Transparent) {
					return string.Empty;
				}

				// A colour equal to a named constant is written by that name. Which name wins for
				// duplicate values depends on dictionary order.
				foreach (var kvp in Colors) {
					if (color == kvp.Value) {
						return kvp.Key;
					}
				}

				culture = CultureInfo.InvariantCulture;
				var converter = TypeDescriptor.GetConverter(typeof(byte));

				string[] components;
				// Alpha is written only when below 1, so opaque colours come out as rgb(...).
				if (color.a < 1.0f) {
					var floatConverter = TypeDescriptor.GetConverter(typeof(float));
					// Channels are clamped to 0-1 before scaling to a byte, so values out of range
					// cannot wrap. For example, 1.2 becomes 255.
					components = new[] { converter.ConvertToString(context, culture, (byte)(Mathf.Clamp(color.r, 0.0f, 1.0f) * DenormalizedByteMultiplier)), converter.ConvertToString(context, culture, (byte)(Mathf.Clamp(color.g, 0.0f, 1.0f) * DenormalizedByteMultiplier)), converter.ConvertToString(context, culture, (byte)(Mathf.Clamp(color.b, 0.0f, 1.0f) * DenormalizedByteMultiplier)), floatConverter.ConvertToString(context, culture, Mathf.Clamp(color.a, 0.0f, 1.0f)) };
				} else {
					components = new[] { converter.ConvertToString(context, culture, (byte)(Mathf.Clamp(color.r, 0.0f, 1.0f) * DenormalizedByteMultiplier)), converter.ConvertToString(context, culture, (byte)(Mathf.Clamp(color.g, 0.0f, 1.0f) * DenormalizedByteMultiplier)), converter.ConvertToString(context, culture, (byte)(Mathf.Clamp(color.b, 0.0f, 1.0f) * DenormalizedByteMultiplier)) };
				}

				var rgbFormat = (components.Length == 4) ? "rgba" : "rgb";
				// Commas and invariant numbers are used here, matching what the rgb/rgba regexes
				// accept.
				return string.Format("{0}({1})", rgbFormat, string.Join(", ", components));
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Returns null when the name is not a known colour. The lookup ignores case.
		/// </summary>
		internal static Color? GetNamedColor(string name) {
			Color color;
			if (Colors.TryGetValue(name, out color)) {
				return color;
			}

			return null;
		}

		/// <summary>
		/// Collects every Color-typed field, and every public static Color property, of the given
		/// type into the lookup by member name. A later entry with the same name overwrites an
		/// earlier one.
		/// </summary>
		static void FillConstants(IDictionary<string, Color> colorLookup, Type enumType) {
			var attributes = MethodAttributes.Static | MethodAttributes.Public;

			foreach (var property in enumType.GetFields()) {
				if (property.FieldType == typeof(Color)) {
					colorLookup[property.Name] = (Color)property.GetValue(null);
				}
			}

			// evaluate the static properties
			foreach (var property in enumType.GetProperties()) {
				if (property.PropertyType == typeof(Color)) {
					var method = property.GetGetMethod();
					// Only getters that are both public and static are read, so instance
					// properties are never invoked with a null target.
					if ((method != null) && (method.Attributes & attributes) == attributes) {
						colorLookup[property.Name] = (Color)property.GetValue(null, ArrayUtils<object>.Empty);
					}
				}
			}
		}

		/// <summary>
		/// The whole string must match because of the ^...$ anchors. Matching ignores case, so
		/// "RGB(1,2,3)" is accepted.
		/// </summary>
		static readonly Regex RgbRegex = new Regex("^\\s*rgb\\s*\\(\\s*(\\d+)\\s*,\\s*(\\d+)\\s*,\\s*(\\d+)\\s*\\)\\s*$", RegexOptions.IgnoreCase);
		static readonly Regex RgbaRegex = new Regex("^\\s*rgba\\s*\\(\\s*(\\d+)\\s*,\\s*(\\d+)\\s*,\\s*(\\d+)\\s*\\,\\s*(\\d+(?:\\.\\d+)?)\\s*\\)\\s*$", RegexOptions.IgnoreCase);
		static object colorConstantsLock = new object();
		static IDictionary<string, Color> colorConstants;

		const float NormalizedByteMultiplier = 1 / 255.0f;
		const float DenormalizedByteMultiplier = 255.0f;

		/// <summary>
		/// Built on first use with double-checked locking. The table is filled before it is
		/// published to the field, so other threads see it only after it is complete.
		/// </summary>
		static IDictionary<string, Color> Colors {
			get {
				if (colorConstants == null) {
					lock (colorConstantsLock) {
						if (colorConstants == null) {
							var lookup = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
							FillConstants(lookup, typeof(KnownColors));
							colorConstants = lookup;
						}
					}
				}
				return colorConstants;
			}
		}
	}
}
