/*
 * Describes the download of one URL with optional headers and an optional expected size, which
 * defaults to 0. The WWW object is built from these fields when it is requested.
 */
using System.Collections.Generic;
using static Turbine.Guard;
namespace Turbine.Net.Downloads
{
	public class WwwDownloadRequest : BaseWwwDownloadRequest
	{
		private static readonly Dictionary<string, string> emptyHeaders = new Dictionary<string, string>();

		private long expectedSize;

		public string Url { get; protected set; }

		public Dictionary<string, string> Headers { get; protected set; }

		public override long ExpectedSize { get { return this.expectedSize; } }

		/// <summary>
		/// Leaves Url, Headers and the expected size unset, so a subclass can fill them through the
		/// protected setters.
		/// </summary>
		protected WwwDownloadRequest()
		{ }

		public WwwDownloadRequest(string url, Dictionary<string, string> headers = null, long expectedSize = 0)
		{
			Argument.IsNotNullOrEmpty(url, "url");
			Url = url;
			Headers = headers;
			this.expectedSize = expectedSize;
		}

		public override string Description
		{
			get
			{
				return Url;
			}
		}

		protected override UnityEngine.WWW CreateWww()
		{
			// Null headers are replaced by a single shared empty dictionary.
			return new UnityEngine.WWW(this.Url, null, this.Headers ?? emptyHeaders);
		}
	}
}
