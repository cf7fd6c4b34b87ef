namespace Turbine.Unity.TypeConverters
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using UnityEngine;

	/// <summary>
	/// Represents a <see cref="TypeConverter"/> for <see cref="Quaternion"/>.
	/// </summary>
	public class QuaternionConverter : TypeConverter
	{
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
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			var stringValue = value as string;
			if (stringValue == null) {
				return base.ConvertFrom(context, culture, value);
			}

			// Surrounding whitespace is trimmed before splitting.
			stringValue = stringValue.Trim();
			if (stringValue.Length == 0) {
				return Quaternion.identity;
			}

			if (culture == null) {
				culture = CultureInfo.CurrentCulture;
			}

			// Components are split on the first character of the culture's list separator, so the
			// text format depends on the culture.
			var listSeparator = culture.TextInfo.ListSeparator[0];

			var floatConverter = TypeDescriptor.GetConverter(typeof(float));
			// Each component is read as an Euler angle in degrees, in x, y, z order.
			var components = stringValue.Split(listSeparator);

			var args = new float[components.Length];
			for (var i = 0; i < args.Length; ++i) {
				args[i] = (float)floatConverter.ConvertFromString(context, culture, components[i]);
			}

			switch (args.Length) {
				case 1:
					// Missing y and z angles default to 0: "90" becomes Euler(90, 0, 0).
					return Quaternion.Euler(args[0], 0, 0);
				case 2:
					return Quaternion.Euler(args[0], args[1], 0);
				case 3:
					return Quaternion.Euler(args[0], args[1], args[2]);
				default:
					// More than three components are left to the base converter.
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
		/// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed. 
		/// </param>
		/// <param name="value">The <see cref="T:System.Object" /> to convert. 
		/// </param>
		/// <param name="destinationType">The Type to convert the value parameter to. 
		/// </param>
		/// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null. 
		/// </exception>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			// Throws for a null destination type before value is examined.
			if (destinationType == null) {
				throw new ArgumentNullException("destinationType");
			}

			if (!(value is Quaternion)) {
				return base.ConvertTo(context, culture, value, destinationType);
			}

			var val = (Quaternion)value;
			if (destinationType == typeof(string)) {
				var listSeparator = (culture ?? CultureInfo.CurrentCulture).TextInfo.ListSeparator[0];
				// The output is written as Euler angles, so it may differ from the input angles
				// but describes the same rotation. Numbers and the separator both come from the
				// given culture.
				return string.Format(culture ?? CultureInfo.CurrentCulture, "{0}{1}{2}{3}{4}", val.eulerAngles.x, listSeparator, val.eulerAngles.y, listSeparator, val.eulerAngles.z);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
