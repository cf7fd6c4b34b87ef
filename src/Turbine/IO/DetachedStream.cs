/*
 * Wraps a stream so that disposing the wrapper only detaches it. Once the inner reference is
 * cleared, members that go through Inner throw ObjectDisposedException, while the Can properties
 * return false. The inner stream stays with whoever created it, and closing it is up to them.
 */
using System.IO;

namespace Turbine.IO
{
	/// <summary>
	/// Passes everything through to an inner stream, except that disposing it leaves the inner
	/// stream open (only flushing it), so readers and writers over it can be disposed safely.
	/// </summary>
	public class DetachedStream : Stream
	{
		private Stream innerStream;

		public DetachedStream(Stream innerStream)
		{
			Guard.Argument.IsNotNull(innerStream, nameof(innerStream));
			this.innerStream = innerStream;
		}

		private Stream Inner
		{
			get
			{
				if (innerStream == null)
				{
					throw new System.ObjectDisposedException(nameof(DetachedStream));
				}

				return innerStream;
			}
		}

		/// <summary>
		/// Returns false after disposal instead of throwing, as callers checking stream
		/// capabilities expect.
		/// </summary>
		public override bool CanRead => innerStream != null && innerStream.CanRead;

		public override bool CanSeek => innerStream != null && innerStream.CanSeek;

		public override bool CanWrite => innerStream != null && innerStream.CanWrite;

		public override long Length => Inner.Length;

		public override long Position
		{
			get { return Inner.Position; }
			set { Inner.Position = value; }
		}

		public override void Flush()
		{
			Inner.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return Inner.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return Inner.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			Inner.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			Inner.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && innerStream != null)
			{
				// Only a writable stream is flushed, so buffered writes reach it before the
				// wrapper lets go.
				if (innerStream.CanWrite)
				{
					innerStream.Flush();
				}

				// Clearing the field makes a second Dispose do nothing and makes later calls
				// through Inner throw ObjectDisposedException.
				innerStream = null;
			}

			base.Dispose(disposing);
		}
	}
}
