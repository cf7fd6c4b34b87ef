/*
 * Write counterparts of BinaryReaderExtensions: variable-length integers, marshaled structs and
 * count-prefixed arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Turbine.IO
{
	public static class BinaryWriterExtensions
	{
		/// <summary>
		/// Signed values are reinterpreted as unsigned, so negative numbers take the most bytes: -1
		/// becomes 0xFFFF and is written as three bytes.
		/// </summary>
		public static void WritePacked(this BinaryWriter writer, Int16 value)
		{
			WritePacked(writer, (UInt16)value);
		}

		public static void WritePacked(this BinaryWriter writer, UInt16 value)
		{
			// While more than 7 bits remain, each byte carries the low 7 bits with the high bit
			// set. For example, 300 becomes 0xAC, then 0x02.
			while (value >= 128)
			{
				writer.Write((byte)(value | 128));
				value >>= 7;
			}

			writer.Write((byte)value);
		}

		/// <summary>
		/// -1 becomes 0xFFFFFFFF and is written as five bytes.
		/// </summary>
		public static void WritePacked(this BinaryWriter writer, Int32 value)
		{
			WritePacked(writer, (UInt32)value);
		}

		public static void WritePacked(this BinaryWriter writer, UInt32 value)
		{
			while (value >= 128u)
			{
				writer.Write((byte)(value | 128u));
				value >>= 7;
			}

			writer.Write((byte)value);
		}

		/// <summary>
		/// Any negative long is written as ten bytes.
		/// </summary>
		public static void WritePacked(this BinaryWriter writer, Int64 value)
		{
			WritePacked(writer, (UInt64)value);
		}

		public static void WritePacked(this BinaryWriter writer, UInt64 value)
		{
			while (value >= 128ul)
			{
				writer.Write((byte)(value | 128ul));
				value >>= 7;
			}

			writer.Write((byte)value);
		}

		public static void WriteStruct<T>(this BinaryWriter writer, T value)
		{
			// The buffer size comes from the runtime type of value. The buffer is pinned so that
			// StructureToPtr can write to a fixed address before the bytes go to the stream.
			var bytes = new byte[Marshal.SizeOf(value.GetType())];
			var buffer = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			Marshal.StructureToPtr(value, buffer.AddrOfPinnedObject(), true);
			writer.Write(bytes, 0, bytes.Length);
			buffer.Free();
		}

		public static void WriteArray<T>(this BinaryWriter writer, IList<T> array, Action<T> elementWriter, bool packedCount = true)
		{
			// A null list is written as count 0 with no elements, which ReadArray returns as null.
			int length = array?.Count ?? 0;
			if (packedCount)
			{
				WritePacked(writer, length);
			}
			else
			{
				writer.Write(length);
			}
			for (int i = 0; i < length; ++i)
			{
				elementWriter(array[i]);
			}
		}
	}
}
