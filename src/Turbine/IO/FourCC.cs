using System;
using System.Text;

namespace Turbine.IO
{
	/// <summary>
	/// A four-character code, stored as a 32-bit int whose lowest byte is the first character, so
	/// the four characters read in order in a little-endian stream.
	/// </summary>
	public struct FourCC
		: IEquatable<FourCC>
		, IFormattable
	{
		private readonly int value;

		public FourCC(int value)
		{
			this.value = value;
		}

		public FourCC(char a, char b, char c, char d)
		{
			value = (byte)a | ((byte)b << 8) | ((byte)c << 16) | ((byte)d << 24);
		}

		public FourCC(string code)
		{
			Guard.Argument.IsTrue(code != null && code.Length == 4, nameof(code), "A four-character code needs exactly four characters.");
			value = (byte)code[0] | ((byte)code[1] << 8) | ((byte)code[2] << 16) | ((byte)code[3] << 24);
		}

		public int Value => value;

		public static explicit operator int(FourCC code) => code.value;

		public static explicit operator FourCC(int value) => new FourCC(value);

		public static bool operator ==(FourCC a, FourCC b) => a.value == b.value;

		public static bool operator !=(FourCC a, FourCC b) => a.value != b.value;

		public bool Equals(FourCC other) => value == other.value;

		public override bool Equals(object obj) => obj is FourCC other && Equals(other);

		public override int GetHashCode() => value;

		public override string ToString()
		{
			var builder = new StringBuilder(4);
			for (var shift = 0; shift < 32; shift += 8)
			{
				builder.Append((char)((value >> shift) & 0xFF));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Numeric formats ("X8") format the int value; any other format gives the four characters.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			return string.IsNullOrEmpty(format) ? ToString() : value.ToString(format, formatProvider);
		}
	}
}
