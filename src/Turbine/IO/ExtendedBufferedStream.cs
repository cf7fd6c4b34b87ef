/*
 * Wraps a readable stream with a read-ahead buffer that the caller supplies, and allows only
 * forward reading. Read serves bytes from the buffer and refills it from the inner stream only
 * once it is used up. Position reports the logical position by subtracting the unread buffered
 * bytes. Dispose closes the inner stream once and hands the buffer back through the callback;
 * after that, members that go through Inner throw ObjectDisposedException.
 */
using System;
using System.IO;

namespace Turbine.IO
{
	/// <summary>
	/// A read buffer over another stream that uses a buffer supplied by the caller; on dispose the
	/// inner stream is closed and the buffer handed back through the release callback.
	/// </summary>
	public class ExtendedBufferedStream : Stream
	{
		private Stream innerStream;
		private byte[] buffer;
		private readonly Action<byte[]> releaseBuffer;
		/// <summary>
		/// bufferOffset is the next unread byte and bufferCount the number of valid bytes in
		/// buffer; when they are equal the buffer is used up.
		/// </summary>
		private int bufferOffset;
		private int bufferCount;

		public ExtendedBufferedStream(Stream innerStream, byte[] buffer, Action<byte[]> releaseBuffer = null)
		{
			Guard.Argument.IsNotNull(innerStream, nameof(innerStream));
			Guard.Argument.IsNotNullOrEmpty(buffer, nameof(buffer));

			this.innerStream = innerStream;
			this.buffer = buffer;
			this.releaseBuffer = releaseBuffer;
		}

		private Stream Inner
		{
			get
			{
				if (innerStream == null)
				{
					throw new ObjectDisposedException(nameof(ExtendedBufferedStream));
				}

				return innerStream;
			}
		}

		public override bool CanRead => innerStream != null && innerStream.CanRead;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		public override long Length => Inner.Length;

		public override long Position
		{
			// Example: a 4096-byte buffer filled at inner position 4096, with 1000 bytes handed
			// out, gives 4096 - (4096 - 1000) = 1000.
			get { return Inner.Position - (bufferCount - bufferOffset); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] destination, int offset, int count)
		{
			var inner = Inner;
			if (count == 0)
			{
				return 0;
			}

			if (bufferOffset >= bufferCount)
			{
				// A read at least as large as the buffer skips it.
				if (count >= buffer.Length)
				{
					return inner.Read(destination, offset, count);
				}

				bufferOffset = 0;
				bufferCount = inner.Read(buffer, 0, buffer.Length);
				if (bufferCount == 0)
				{
					return 0;
				}
			}

			// A call returns at most the bytes left in the buffer, so it can return fewer than
			// count before the stream ends.
			int copied = Math.Min(count, bufferCount - bufferOffset);
			Buffer.BlockCopy(buffer, bufferOffset, destination, offset, copied);
			bufferOffset += copied;
			return copied;
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] source, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && innerStream != null)
			{
				innerStream.Dispose();
				// Clearing innerStream makes a second Dispose skip this block, so the buffer is
				// released only once.
				innerStream = null;

				var released = buffer;
				buffer = null;
				releaseBuffer?.Invoke(released);
			}

			base.Dispose(disposing);
		}
	}
}
