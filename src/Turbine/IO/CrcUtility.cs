/*
 * Computes CRC-32 checksums using a 256-entry table built once in the static constructor. The
 * register starts at all ones, each byte is folded in least significant bit first through the
 * table, and the result is inverted at the end. The struct overload checksums the struct's
 * marshaled bytes the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Turbine.IO
{
	public static class Crc32
    {
		#region Constants

		/// <summary>
		/// Generator polynomial in bit-reversed form, matching the right-shifting table loop.
		/// </summary>
		private const UInt32 s_generator = 0xEDB88320;

		#endregion

		#region Fields

		private static readonly UInt32[] m_checksumTable;

		#endregion

		#region Constructors

		static Crc32()
		{
			// Entry i is the register after shifting byte i through eight steps, XORing in the
			// generator whenever a 1 bit is shifted out.
			m_checksumTable = Enumerable.Range(0, 256).Select(i =>
			{
				var tableEntry = (UInt32)i;
				for (int j = 0; j < 8; ++j)
				{
					tableEntry = ((tableEntry & 1) != 0) ? (s_generator ^ (tableEntry >> 1)) : (tableEntry >> 1);
				}

				return tableEntry;
			}).ToArray();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the CRC-32 chksum of the given buffer
		/// <para>See: http://stackoverflow.com/a/26058654/407027</para>
		/// </summary>
		/// <param name="byteStream">The bytes to be checksummed.</param>
		public static uint Calculate(IEnumerable<byte> byteStream)
		{
			try
			{
				var startingChecksumRegister = uint.MaxValue;
				// Aggregate folds the bytes in order. Empty input returns ~0xFFFFFFFF, which is 0.
				return ~byteStream.Aggregate(startingChecksumRegister, ChecksumAggregator);
			}
			catch (FormatException ex)
			{
				throw new CrcException("Could not read the stream out as bytes.", ex);
			}
			catch (InvalidCastException ex)
			{
				throw new CrcException("Could not read the stream out as bytes.", ex);
			}
			catch (OverflowException ex)
			{
				throw new CrcException("Could not read the stream out as bytes.", ex);
			}
		}

		private static uint ChecksumAggregator(uint checksumRegister, byte currentByte)
		{
			// The low register byte XORed with the input byte picks the table entry, which is
			// combined with the register shifted right by 8.
			return m_checksumTable[(checksumRegister & 0xFF) ^ currentByte] ^ (checksumRegister >> 8);
		}

		public static uint Calculate<T>(T @struct) where T : struct
		{
			using (var stream = new MemoryStream())
			{
				stream.WriteStruct(@struct);
				// The checksum covers the struct's bytes as written to the memory stream.
				return Calculate(stream.ToArray());
			}
		}

		#endregion
    }

	/// <summary>
	/// Thrown by Calculate, wrapping format, cast or overflow errors raised while enumerating the
	/// input bytes.
	/// </summary>
	public class CrcException : Exception
	{
		public CrcException(string message) : base(message) { }
		public CrcException(string message, Exception innerException) : base(message, innerException) { }
	}

}
