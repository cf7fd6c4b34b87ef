namespace Turbine.Unity.TypeConverters
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using UI;
	using UnityEngine;

	/// <summary>
	/// Represents a <see cref="TypeConverter"/> for <see cref="TextEffectParameters"/>.
	/// </summary>
	/// <typeparam name="T">Type of effect parameters, must be a subclass of <see cref="TextEffectParameters"/>.</typeparam>
	public abstract class TextEffectConverter<T> : TypeConverter
	{
		/// <summary>
		/// A number must be followed by whitespace to match, so a trailing number with no colour
		/// after it is not read as a distance.
		/// </summary>
		private static Regex floatRegex = new Regex(@"([-+]?(?:[0-9]+|[0-9]*\.[0-9]+)(?:[eE][0-9]+)?)\s+");
		/// <summary>
		/// Takes either a complete rgb(...) or rgba(...) group, which may contain spaces, or else
		/// the next run of non-space characters.
		/// </summary>
		private static Regex colorRegex = new Regex(@"(rgba?\([^)]+\)|\S+)");


		/// <summary>
		/// Creates a instance of <see cref="TextEffectParameters"/> for the effect <see cref="Type"/>.
		/// </summary>
		/// <param name="distance">Distance of the effect.</param>
		/// <param name="color">Color of the effect.</param>
		/// <returns>Instance of <see cref="TextEffectParameters"/> for <see cref="Type"/>.</returns>
		protected abstract T CreateEffect(Vector2 distance, Color color);
		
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
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			var stringValue = value as string;
			if (stringValue == null) {
				return base.ConvertFrom(context, culture, value);
			}

			stringValue = stringValue.Trim();
			// Empty input or the exact, case-sensitive word "none" yields null, meaning no effect.
			if (stringValue.Length == 0 || stringValue.Equals("none")) {
				return null;
			}

			if (culture == null) {
				culture = CultureInfo.CurrentCulture;
			}

			var floatConverter = TypeDescriptor.GetConverter(typeof(float));
			var distance = Vector2.zero;
			var color = Color.black;
			var position = 0;

			// The format is [x [y]] [colour]. A single number applies to both axes: "2 red" gives
			// distance (2, 2).
			var match = floatRegex.Match(stringValue);
			if (match.Success) {
				var x = (float)floatConverter.ConvertFromString(match.Value);
				position += match.Length;
				
				// The second search starts after the first match. Regex.Match with a start index
				// does not anchor there, so it can match further along the string.
				match = floatRegex.Match(stringValue, position);
				if (!match.Success) {
					distance = new Vector2(x, x);
				} else {
					var y = (float)floatConverter.ConvertFromString(match.Value);
					position += match.Length;
					
					distance = new Vector2(x, y);
				}
			}
			
			// When no colour is found, black is used, and a missing distance stays at zero.
			match = colorRegex.Match(stringValue, position);
			if (match.Success) {
				color = (Color)ColorConverter.Default.ConvertFromString(match.Value);
				position += match.Length;
			}
			
			return CreateEffect(distance, color);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information. 
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object" /> that represents the converted value. 
		/// </returns>
		/// <param name="context">A <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context. 
		/// </param>
		/// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed. 
		/// </param>
		/// <param name="value">The <see cref="T:System.Object" /> to convert. 
		/// </param>
		/// <param name="destinationType">The Type to convert the value parameter to. 
		/// </param>
		/// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null. 
		/// </exception>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			Guard.Argument.IsNotNull(destinationType, "destinationType");
			if (!(value is TextEffectParameters)) {
				return base.ConvertTo(context, culture, value, destinationType);
			}
			
			var parameter = (TextEffectParameters)value;
			if (destinationType == typeof(string)) {
				string space = " ";
				var color = ColorConverter.Default.ConvertToString(parameter.Color);
				// A uniform distance is written once, and a zero distance is omitted, matching the
				// forms ConvertFrom accepts.
				if (parameter.Distance.x == parameter.Distance.y) {
					if (parameter.Distance.x == 0.0f) {
						return string.Format("{0}", color);
					} else {
						return string.Format("{0}{1}{2}", parameter.Distance.x, space, color);
					}
				} else {
					return string.Format("{0}{1}{2}{3}{4}", parameter.Distance.x, space, parameter.Distance.y, space, color);
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
