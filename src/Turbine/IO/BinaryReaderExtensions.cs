/*
 * Read helpers for BinaryReader: fixed-size GUIDs, variable-length integers, marshaled structs and
 * count-prefixed arrays. Each variable-length integer is stored in 7-bit groups, low group first,
 * and a set high bit means another byte follows, which is the layout
 * BinaryWriterExtensions.WritePacked produces.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Turbine.IO
{
	public static class BinaryReaderExtensions
	{
		#region Fields
		
		/// <summary>
		/// Byte length of a Guid, computed once by the static constructor from
		/// Guid.Empty.ToByteArray.
		/// </summary>
		private static int guidSize;

		#endregion

		#region Methods

		public static Guid ReadGuid(this BinaryReader reader)
		{
			// Near the end of the stream ReadBytes can return fewer bytes, in which case the Guid
			// constructor throws instead of building a partial value.
			return new Guid(reader.ReadBytes(guidSize));
		}

		/// <summary>
		/// Each byte adds its low 7 bits at the current shift, and the loop ends on a byte whose
		/// high bit is clear. For example, bytes 0xAC 0x02 give 0x2C + (0x02 &lt;&lt; 7) = 44 + 256
		/// = 300. The guard allows at most four bytes, and bits above 16 are dropped by the cast.
		/// </summary>
		public static Int16 ReadPackedInt16(this BinaryReader reader)
		{
			Int16 count = 0;
			byte byteIn = 0;
			int shift = 0;
			do
			{
				if (shift > 21)
				{
					throw new FormatException("Too many bytes for 7bit encoded short.");
				}

				byteIn = reader.ReadByte();
				count |= (Int16)((byteIn & 127) << shift);
				shift += 7;
			} while ((byteIn & 128) != 0);
			return count;
		}

		/// <summary>
		/// Same decoding as ReadPackedInt16 with an unsigned result and the same four-byte limit.
		/// </summary>
		public static UInt16 ReadPackedUInt16(this BinaryReader reader)
		{
			UInt16 count = 0;
			byte byteIn = 0;
			int shift = 0;
			do
			{
				if (shift > 21)
				{
					throw new FormatException("Too many bytes for 7bit encoded ushort.");
				}

				byteIn = reader.ReadByte();
				count |= (UInt16)((byteIn & 127) << shift);
				shift += 7;
			} while ((byteIn & 128) != 0);
			return count;
		}

		/// <summary>
		/// Shifts run 0, 7, ..., 35, so up to six bytes are read before FormatException.
		/// WritePacked(Int32) writes negative values as five bytes, because it casts them to UInt32
		/// first.
		/// </summary>
		public static Int32 ReadPackedInt32(this BinaryReader reader)
		{
			Int32 count = 0;
			byte byteIn = 0;
			int shift = 0;
			do
			{
				if (shift > 35)
				{
					throw new FormatException("Too many bytes for 7bit encoded int.");
				}

				byteIn = reader.ReadByte();
				count |= ((byteIn & 127) << shift);
				shift += 7;
			} while ((byteIn & 128) != 0);
			return count;
		}

		/// <summary>
		/// Unsigned counterpart of ReadPackedInt32, using a uint mask so the groups are combined
		/// without sign.
		/// </summary>
		public static UInt32 ReadPackedUInt32(this BinaryReader reader)
		{
			UInt32 count = 0;
			byte byteIn = 0;
			int shift = 0;
			do
			{
				if (shift > 35)
				{
					throw new FormatException("Too many bytes for 7bit encoded uint.");
				}

				byteIn = reader.ReadByte();
				count |= ((byteIn & 127u) << shift);
				shift += 7;
			} while ((byteIn & 128) != 0);
			return count;
		}

		/// <summary>
		/// The guard permits shifts up to 63, which is ten bytes. A negative long written by
		/// WritePacked always takes all ten.
		/// </summary>
		public static Int64 ReadPackedInt64(this BinaryReader reader)
		{
			Int64 count = 0;
			byte byteIn = 0;
			int shift = 0;
			do
			{
				if (shift > 63)
				{
					throw new FormatException("Too many bytes for 7bit encoded long.");
				}

				byteIn = reader.ReadByte();
				count |= ((byteIn & 127L) << shift);
				shift += 7;
			} while ((byteIn & 128) != 0);
			return count;
		}

		/// <summary>
		/// Unsigned counterpart of ReadPackedInt64, using a ulong mask.
		/// </summary>
		public static UInt64 ReadPackedUInt64(this BinaryReader reader)
		{
			UInt64 count = 0;
			byte byteIn = 0;
			int shift = 0;
			do
			{
				if (shift > 63)
				{
					throw new FormatException("Too many bytes for 7bit encoded ulong.");
				}

				byteIn = reader.ReadByte();
				count |= ((byteIn & 127ul) << shift);
				shift += 7;
			} while ((byteIn & 128) != 0);
			return count;
		}

		/// <summary>
		/// Reads exactly Marshal.SizeOf(type) bytes and throws EndOfStreamException on a short
		/// read. The buffer is pinned so that PtrToStructure can copy from its fixed address, and
		/// the handle is freed afterwards.
		/// </summary>
		public static object ReadStruct(this BinaryReader reader, Type type)
		{
			var size = Marshal.SizeOf(type);
			var data = reader.ReadBytes(size);
			if (data.Length < size)
			{
				throw new EndOfStreamException();
			}
			var bytes = GCHandle.Alloc(data, GCHandleType.Pinned);
			var result = Marshal.PtrToStructure(bytes.AddrOfPinnedObject(), type);
			bytes.Free();
			return result;
		}

		public static T ReadStruct<T>(this BinaryReader reader)
		{
			return (T)ReadStruct(reader, typeof(T));
		}

		/// <summary>
		/// The count is read packed by default or as a plain four-byte Int32, and elementReader is
		/// called that many times in order. A count of zero returns null rather than an empty
		/// array, so an array written null or empty reads back as null.
		/// </summary>
		public static T[] ReadArray<T>(this BinaryReader reader, Func<T> elementReader, bool hasPackedCount = true)
		{
			int length = hasPackedCount ? reader.ReadPackedInt32() : reader.ReadInt32();
			if (length == 0)
			{
				return null;
			}
			var array = new T[length];
			for (int i = 0; i < length; ++i)
			{
				array[i] = elementReader();
			}
			return array;
		}

		#endregion

		#region Constructors

		static BinaryReaderExtensions() => guidSize = Guid.Empty.ToByteArray().Length;

		#endregion
	}
}
