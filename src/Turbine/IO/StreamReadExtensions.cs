using System.IO;

namespace Turbine.IO
{
	public static class StreamReadExtensions
	{
		/// <summary>
		/// Reads the stream from its current position to its end.
		/// </summary>
		public static byte[] ReadToEnd(this Stream stream)
		{
			using (MemoryStream buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}
	}
}
