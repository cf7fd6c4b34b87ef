/*
 * Wraps a completed WWW as an IWebResponse. The constructor copies the final URL and every
 * response header. The body is served as a read-only memory stream over the WWW bytes, and each
 * member checks for disposal first. Disposal releases the WWW and then tells the owning request.
 */
using System;
using System.IO;
using System.Net;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Turbine.Net
{
	public class WWWResponse : DisposableObject, IWebResponse
	{
		private WebHeaderCollection headers;

		private Uri responseUri;

		private WWWRequest Request { get; set; }

		private WWW WWW { get; set; }

		internal WWWResponse(WWWRequest request, WWW www)
		{
			Guard.Argument.IsNotNull(request, "request");
			Guard.Argument.IsNotNull(www, "www");

			Request = request;
			WWW = www;
			ResponseUri = new Uri(www.url);
			Headers = new WebHeaderCollection();
			foreach (var item in WWW.responseHeaders)
			{
				Headers.Add(item.Key, item.Value);
			}
		}

		#region IWebResponse Members

		public long ContentLength
		{
			get
			{
				this.CheckDisposed();
				// Reports the bytes actually received rather than a Content-Length header value.
				return this.WWW.bytesDownloaded;
			}
		}

		public string ContentType
		{
			get
			{
				this.CheckDisposed();
				// Returns null every time; a Content-Type header, if the server sent one, can be
				// read from Headers.
				return null;
			}
		}

		public WebHeaderCollection Headers
		{
			get
			{
				this.CheckDisposed();
				return this.headers;
			}
			private set
			{
				this.CheckDisposed();
				this.headers = value;
			}
		}

		public Uri ResponseUri
		{
			get
			{
				this.CheckDisposed();
				return this.responseUri;
			}
			private set
			{
				this.CheckDisposed();
				this.responseUri = value;
			}
		}

		#endregion

		#region IWebResponse Members

		public Stream GetResponseStream()
		{
			this.CheckDisposed();
			// Each call returns a new non-writable stream over the same byte array.
			return new MemoryStream(this.WWW.bytes, false);
		}

		public IPromise<Stream> GetResponseStreamDeferred()
		{
			// The bytes are already in memory, so the promise is created already resolved.
			return Promise<Stream>.FromValue(this.GetResponseStream());
		}

		#endregion

		protected override void OnDisposed()
		{
			this.WWW.Dispose();
			this.WWW = null;

			// The owning request is told only after the WWW has been released.
			this.Request.ResponseDisposed();
			this.Request = null;

			base.OnDisposed();
		}
	}
}
