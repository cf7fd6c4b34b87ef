using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Turbine.IO
{
	public static class StreamExtensions
	{
		/// <summary>
		/// Copies the rest of the source, from its current position, into the destination.
		/// Neither stream is closed.
		/// </summary>
		public static void StreamTo(this Stream source, Stream destination)
		{
			Guard.Argument.IsNotNull(source, nameof(source));
			Guard.Argument.IsNotNull(destination, nameof(destination));

			source.CopyTo(destination);
		}

		/// <summary>
		/// Writes the raw bytes of a struct as marshalled to unmanaged memory.
		/// </summary>
		public static void WriteStruct<T>(this Stream stream, T value) where T : struct
		{
			Guard.Argument.IsNotNull(stream, nameof(stream));

			var bytes = new byte[Marshal.SizeOf(value.GetType())];
			var buffer = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(value, buffer.AddrOfPinnedObject(), false);
			}
			finally
			{
				buffer.Free();
			}

			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
