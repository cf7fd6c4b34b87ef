/*
 * Holds the settings read by WebRequestFactory: the proxy for new requests, buffer callbacks,
 * response buffering (4096 bytes by default) and the advertised compression (GZip by default).
 */
using System;
using System.Net;

namespace Turbine.Net
{
	public class WebRequestFactoryOptions : BaseWebRequestFactoryOptions
	{
		public static readonly WebRequestFactoryOptions Default = new WebRequestFactoryOptions();

		public IWebProxy DefaultWebProxy { get; set; }

		public Func<long, byte[]> GetBufferFunction { get; set; }
		public Action<long, byte[]> ReleaseBufferFunction { get; set; }

		public bool BufferResponseStreams { get; set; } = true;
		public int ResponseStreamBufferSize { get; set; } = 4096;

		public DecompressionMethods SupportedCompression { get; set; } = DecompressionMethods.GZip;
	}
}
