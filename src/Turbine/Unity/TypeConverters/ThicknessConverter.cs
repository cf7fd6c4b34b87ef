namespace Turbine.Unity.TypeConverters
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Security;
	using UI;

	/// <summary>
	/// Represents a <see cref="TypeConverter"/> for <see cref="Thickness"/>.
	/// </summary>
	public class ThicknessConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the specified source type to the native type of the converter using the specified context. 
		/// </summary>
		/// <returns>
		/// true if an object of the specified type can be converted; otherwise, false, 
		/// </returns>
		/// <param name="typeDescriptorContext">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> object that provides a format context. 
		/// </param>
		/// <param name="sourceType">A <see cref="T:System.Type" />, which represents the type of the source that is being evaluated for conversion. 
		/// </param>
		public override bool CanConvertFrom(ITypeDescriptorContext typeDescriptorContext, Type sourceType) {
			// Strings and numeric types are accepted. Byte, SByte and Boolean are not listed, so
			// they return false.
			switch (Type.GetTypeCode(sourceType)) {
				case TypeCode.String:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context. 
		/// </summary>
		/// <returns>
		/// true if this converter can perform the conversion; otherwise, false. 
		/// </returns>
		/// <param name="typeDescriptorContext">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> object that provides a format context. 
		/// </param>
		/// <param name="destinationType">A <see cref="T:System.Type" /> that represents the type you want to convert to. 
		/// </param>
		public override bool CanConvertTo(ITypeDescriptorContext typeDescriptorContext, Type destinationType) {
			// Can convert to the ToString type/destination 
			if (destinationType != typeof(InstanceDescriptor) && destinationType != typeof(string)) {
				// Only string and InstanceDescriptor can be produced.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts the specified object to the native type of the converter using the specified context. 
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object" /> with the converted value of the specified object. 
		/// </returns>
		/// <param name="typeDescriptorContext">A <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context. 
		/// </param>
		/// <param name="cultureInfo">A <see cref="T:System.Globalization.CultureInfo" />, which holds the cultural environment for this conversion. If the value is null, then a global <see cref="P:System.Globalization.CultureInfo.CurrentCulture" /> is assumed. 
		/// </param>
		/// <param name="source">An <see cref="T:System.Object" /> to convert. 
		/// </param>
		public override object ConvertFrom(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, object source) {
			if (source == null) {
				// Null input throws rather than producing a default thickness.
				throw GetConvertFromException(source);
			}

			if (source is string) {
				return FromString((string)source, cultureInfo);
			}

			if (source is float) {
				return new Thickness((float)source);
			}

			if (source is double) {
				return new Thickness((float)(double)source);
			}

			// Any other numeric type becomes a uniform thickness, converted with the given
			// culture.
			return new Thickness(Convert.ToSingle(source, cultureInfo));
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information. 
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Object" /> that represents the converted value. 
		/// </returns>
		/// <param name="typeDescriptorContext">A <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context. 
		/// </param>
		/// <param name="cultureInfo">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed.  
		/// </param>
		/// <param name="value">The <see cref="T:System.Object" /> to convert. 
		/// </param>
		/// <param name="destinationType">The Type to convert the value parameter to. 
		/// </param>
		/// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null. 
		/// </exception>
		/// <exception cref="T:System.ArgumentNullException">The value parameter is null. 
		/// </exception>
		[SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Double.ToString", Justification = "Consistent with Platform")]
		[SecurityCritical]
		public override object ConvertTo(ITypeDescriptorContext typeDescriptorContext, CultureInfo cultureInfo, object value, Type destinationType) {
			if (value == null) {
				throw new ArgumentNullException("value");
			}

			if (destinationType == null) {
				throw new ArgumentNullException("destinationType");
			}

			if (!(value is Thickness)) {
				// Non-Thickness values throw here rather than deferring to the base converter,
				// unlike the other converters.
				throw new ArgumentException(string.Format("UnexpectedParameterType", value.GetType(), typeof(Thickness)), "value");
			}

			var th = (Thickness)value;
			if (destinationType == typeof(string)) {
				return ToString(th, cultureInfo);
			}

			if (destinationType != typeof(InstanceDescriptor)) {
				throw new ArgumentException(string.Format("CannotConvertType", typeof(Thickness), destinationType.FullName));
			}

			// The InstanceDescriptor names the four-float constructor in the same left, top,
			// right, bottom order as the arguments.
			return new InstanceDescriptor(
			typeof(Thickness).GetConstructor(new Type[] { typeof(float), typeof(float), typeof(float), typeof(float) }),
			new object[] { th.Left, th.Top, th.Right, th.Bottom });
		}

		internal static Thickness FromString(string s, CultureInfo cultureInfo) {
			cultureInfo = cultureInfo ?? CultureInfo.CurrentCulture;
			// Only the first character of the culture's list separator is used to split the text.
			var listSeparator = cultureInfo.TextInfo.ListSeparator[0];

			var floatConverter = TypeDescriptor.GetConverter(typeof(float));
			var components = s.Split(listSeparator);

			var args = new float[components.Length];
			for (var i = 0; i < args.Length; ++i) {
				args[i] = (float)floatConverter.ConvertFromString(null, cultureInfo, components[i]);
			}

			switch (args.Length) {
				case 1:
					return new Thickness(args[0]);
				case 2:
					// Two values mean horizontal, then vertical: "1,2" gives left=1, top=2,
					// right=1, bottom=2.
					return new Thickness(args[0], args[1], args[0], args[1]);
				case 4:
					return new Thickness(args[0], args[1], args[2], args[3]);
				default:
					// Three values, or more than four, are rejected with a FormatException.
					throw new FormatException(string.Format("Invalid thickness string: {0}", s));
			}
		}

		/// <summary>
		/// Writes the shortest form that FromString reads back to the same thickness.
		/// </summary>
		internal static string ToString(Thickness th, CultureInfo cultureInfo) {
			cultureInfo = cultureInfo ?? CultureInfo.CurrentCulture;
			var listSeparator = cultureInfo.TextInfo.ListSeparator[0];

			// string convert
			if ((th.Left == th.Right) && (th.Top == th.Bottom)) {
				if (th.Left == th.Top) {
					return string.Format(cultureInfo, "{0}", th.Left);
				}
				return string.Format(cultureInfo, "{0}{1}{2}", th.Left, listSeparator, th.Top);
			}

			return string.Format(cultureInfo, "{0}{1}{2}{3}{4}{5}{6}", th.Left, listSeparator, th.Top, listSeparator, th.Right, listSeparator, th.Bottom);
		}
	}
}
