/*
 * Creates wrapped WebRequest objects behind the IWebRequest abstraction, and wraps their responses
 * so callers get typed response objects and typed exceptions. The factory builds an
 * Accept-Encoding value once from its options, and gives that header and the configured proxy to
 * each request it creates. A request wrapper exposes the underlying request's settings and hands
 * out the request stream directly or as a promise. It closes that stream before fetching the
 * response, then maps the response to an HTTP, FTP, file or generic wrapper. Every wrapper checks
 * its factory on each access and disposes itself once the factory is gone.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using CompressionMode = Ionic.Zlib.CompressionMode;

namespace Turbine.Net
{
	public class WebRequestFactory : BaseWebRequestFactory
	{
		/// <summary>
		/// Hides the base Options with the concrete type; the cast relies on the constructor
		/// passing a WebRequestFactoryOptions, with Default used when none is given.
		/// </summary>
		public new WebRequestFactoryOptions Options
		{
			get { return (WebRequestFactoryOptions) base.Options; }
		}

		/// <summary>
		/// Computed once in the constructor; it is empty when neither GZip nor Deflate is enabled,
		/// and then no Accept-Encoding header is sent.
		/// </summary>
		private string AcceptsEncodingsHeader { get; set; }

		public WebRequestFactory(WebRequestFactoryOptions options = null)
			: base(options ?? WebRequestFactoryOptions.Default, null)
		{
			// Joins the enabled methods in a fixed order: GZip alone gives "gzip", GZip|Deflate
			// gives "gzip, deflate", and Deflate alone gives "deflate".
			var acceptsEncodings = "";
			if ((Options.SupportedCompression & DecompressionMethods.GZip) != 0) acceptsEncodings += "gzip";
			if ((Options.SupportedCompression & DecompressionMethods.Deflate) != 0)
			{
				if (acceptsEncodings.Length != 0) acceptsEncodings += ", ";
				acceptsEncodings += "deflate";
			}
			AcceptsEncodingsHeader = acceptsEncodings;
		}

		protected override IWebRequest CreateWebRequest(Uri address)
		{
			Guard.Argument.IsNotNull(address, "address");

			// The wrapper keeps the factory for logging, option lookups and the disposal check on
			// every later call.
			var webRequest = new WebRequestWrapper(this, address);
			if (Options != null)
			{
				webRequest.Proxy = Options.DefaultWebProxy;
			}

			// Only encodings that GetResponseStream can decompress are advertised.
			if (!string.IsNullOrEmpty(AcceptsEncodingsHeader))
			{
				webRequest.Headers[HttpRequestHeader.AcceptEncoding] = AcceptsEncodingsHeader;
			}

			return webRequest;
		}

		#region WebRequestWrapper Class

		/// <summary>
		/// WebRequest.Create picks the concrete request type from the URI scheme, so HTTP-only
		/// members such as Accept raise a state error for other schemes.
		/// </summary>
		private class WebRequestWrapper : DisposableObject, IWebRequest, IWebRequestWithProxy
		{
			/// <summary>
			/// Holds the begin result while an asynchronous stream or response call is pending;
			/// each callback resets it to null.
			/// </summary>
			private IAsyncResult asyncResult;

			private WebRequestFactory WebRequestFactory { get; set; }
			private ILogger Logger { get; }

			private WebRequest Request { get; set; }
			private Stream RequestStream { get; set; }
			private HttpWebRequest HttpRequest
			{
				get { return Request as HttpWebRequest; }
			}

			public WebRequestWrapper(WebRequestFactory webRequestFactory, Uri address)
			{
				Guard.Argument.IsNotNull(webRequestFactory, "webRequestFactory");
				WebRequestFactory = webRequestFactory;
				// Runs after the factory is stored, so a factory that is already disposed disposes
				// this wrapper at once.
				CheckDisposed();

				Logger = WebRequestFactory.LogManager.GetLogger(GetType());

				Request = WebRequest.Create(address);

				var httpWebRequest = Request as HttpWebRequest;
				if (httpWebRequest != null)
				{
					httpWebRequest.Accept = "*/*";
					httpWebRequest.UserAgent = ".NET Web Request";
				}
			}

			/// <summary>
			/// Drops the factory and request references and disposes any request stream still held.
			/// </summary>
			protected override void OnDisposed()
			{
				WebRequestFactory = null;
				Request = null;

				RequestStream?.Dispose();
				RequestStream = null;

				base.OnDisposed();
			}

			/// <summary>
			/// Ties this wrapper's lifetime to the factory: if the factory is null or disposed, the
			/// wrapper disposes itself first, and then the base check runs against that updated
			/// state.
			/// </summary>
			protected new void CheckDisposed()
			{
				if (!IsDisposed)
				{
					if (WebRequestFactory == null || WebRequestFactory.IsDisposed)
					{
						Dispose();
					}
				}
				base.CheckDisposed();
			}

			public string Accept
			{
				get
				{
					CheckDisposed();
					Guard.State.IsNotNull(HttpRequest, "Accept is not support for a request to \"{0}\".", RequestUri);
					return HttpRequest.Accept;
				}
				set
				{
					WebRequestFactory.CheckDisposed();
					Guard.State.IsNotNull(HttpRequest, "Accept is not support for a request to \"{0}\".", RequestUri);
					HttpRequest.Accept = value;
				}
			}

			public long ContentLength
			{
				get
				{
					CheckDisposed();
					return Request.ContentLength;
				}
				set
				{
					CheckDisposed();
					Request.ContentLength = value;
				}
			}

			public string ContentType
			{
				get
				{
					CheckDisposed();
					return Request.ContentType;
				}
				set
				{
					CheckDisposed();
					Request.ContentType = value;
				}
			}

			public WebHeaderCollection Headers
			{
				get
				{
					CheckDisposed();
					return Request.Headers;
				}
				set
				{
					CheckDisposed();
					Request.Headers = value;
				}
			}

			public string Method
			{
				get
				{
					CheckDisposed();
					return Request.Method;
				}
				set
				{
					CheckDisposed();
					Request.Method = value;
				}
			}

			public Uri RequestUri
			{
				get
				{
					CheckDisposed();
					return Request.RequestUri;
				}
			}

			public TimeSpan Timeout
			{
				get
				{
					CheckDisposed();
					// The setter truncates fractional milliseconds, so 1.5 ms is stored as 1.
					return TimeSpan.FromMilliseconds(Request.Timeout);
				}
				set
				{
					CheckDisposed();
					Request.Timeout = (int) value.TotalMilliseconds;
				}
			}

			public Stream GetRequestStream()
			{
				CheckDisposed();
				// Kept so that GetResponse and disposal can close it; a second call replaces the
				// stored reference.
				RequestStream = Request.GetRequestStream();
				return RequestStream;
			}

			public IPromise<Stream> GetRequestStreamDeferred()
			{
				CheckDisposed();

				var deferred = new Deferred<Stream>();
				// The stream is stored before the promise succeeds; any failure from
				// EndGetRequestStream is wrapped in a WebRequestException.
				asyncResult = Request.BeginGetRequestStream(ar =>
				{
					asyncResult = null;
					try
					{
						RequestStream = Request.EndGetRequestStream(ar);
						deferred.Succeed(RequestStream);
					}
					catch (Exception exc)
					{
						deferred.Fail(new WebRequestException(exc.Message, exc));
					}
				}, null);
				return deferred.Promise;
			}

			/// <summary>
			/// Picks the most specific wrapper from the runtime response type, checking HTTP, then
			/// FTP, then file, and falls back to a plain wrapper.
			/// </summary>
			private IWebResponse CreateWebResponse(WebResponse webResponse)
			{
				CheckDisposed();

				Guard.Argument.IsNotNull(webResponse, "webResponse");

				var httpWebResponse = webResponse as HttpWebResponse;
				if (httpWebResponse != null)
				{
					return new HttpWebResponseWrapper(WebRequestFactory, httpWebResponse);
				}
				var ftpWebResponse = webResponse as FtpWebResponse;
				if (ftpWebResponse != null)
				{
					return new FtpWebResponseWrapper(WebRequestFactory, ftpWebResponse);
				}
				var fileWebResponse = webResponse as FileWebResponse;
				if (fileWebResponse != null)
				{
					return new FileWebResponseWrapper(WebRequestFactory, fileWebResponse);
				}
				return new WebResponseWrapper(WebRequestFactory, webResponse);
			}

			private void CloseRequestStream()
			{
				if (RequestStream != null)
				{
					RequestStream.Dispose();
					RequestStream = null;
				}
			}

			public IWebResponse GetResponse()
			{
				CheckDisposed();

				try
				{
					// Disposes any stream from GetRequestStream so the request body is finished
					// before the response is requested.
					CloseRequestStream();

					WebResponse webResponse = null;
					webResponse = Request.GetResponse();
					return CreateWebResponse(webResponse);
				}
				catch (WebException webException)
				{
					// A WebException can still carry a server response, such as an HTTP error
					// status; that response is wrapped and attached to an exception typed by its
					// kind.
					IWebResponse webResponse = webException.Response != null
						? CreateWebResponse(webException.Response)
						: null;

					var httpWebResponse = webException.Response as HttpWebResponse;
					if (httpWebResponse != null)
					{
						throw new HttpWebResponseException(webResponse, httpWebResponse.StatusCode, webException.Message, webException);
					}
					var ftpWebResponse = webException.Response as FtpWebResponse;
					if (ftpWebResponse != null)
					{
						throw new FtpWebResponseException(webResponse, ftpWebResponse.StatusCode, webException.Message, webException);
					}
					if (webException.Response as FileWebResponse != null)
					{
						throw new FileWebResponseException(webResponse, webException.Message, webException);
					}
					throw new WebResponseException(webResponse, webException.Message, webException);
				}
				catch (Exception ex)
				{
					// Non-WebException failures from the try block end here with no response
					// attached; exceptions thrown by the handler above are not caught again.
					throw new WebResponseException(null, ex.Message, ex);
				}
			}

			public IPromise<IWebResponse> GetResponseDeferred()
			{
				CheckDisposed();

				// The promise returned here settles from the BeginGetResponse callback.
				return Deferred.StartWaitFor(() =>
				{
					CloseRequestStream();

					var deferred = new Deferred<IWebResponse>();
					asyncResult = Request.BeginGetResponse(ar =>
					{
						asyncResult = null;
						try
						{
							// Checked inside the callback because disposal can happen while the
							// call is pending; the ObjectDisposedException reaches the promise
							// unwrapped.
							CheckDisposed();
							var webResponse = Request.EndGetResponse(ar);
							deferred.Succeed(CreateWebResponse(webResponse));
						}
						catch (ObjectDisposedException odExc)
						{
							deferred.Fail(odExc);
						}
						catch (WebException webException)
						{
							// The asynchronous path reports a WebException with no response, or
							// with an unrecognised response type, as a WebRequestException.
							if (webException.Response == null)
							{
								deferred.Fail(new WebRequestException(webException.Message, webException));
								return;
							}

							var webResponse = CreateWebResponse(webException.Response);

							var httpWebResponse = webException.Response as HttpWebResponse;
							if (httpWebResponse != null)
							{
								deferred.Fail(new HttpWebResponseException(webResponse, httpWebResponse.StatusCode, webException.Message, webException));
								return;
							}
							var ftpWebResponse = webException.Response as FtpWebResponse;
							if (ftpWebResponse != null)
							{
								deferred.Fail(new FtpWebResponseException(webResponse, ftpWebResponse.StatusCode, webException.Message, webException));
								return;
							}
							if (webException.Response as FileWebResponse != null)
							{
								deferred.Fail(new FileWebResponseException(webResponse, webException.Message, webException));
								return;
							}
							deferred.Fail(new WebRequestException(webException.Message, webException));
						}
						catch (Exception exc)
						{
							deferred.Fail(new WebRequestException(exc.Message, exc));
						}
					}, null);
					return deferred.Promise;
				});
			}

			public IWebProxy Proxy
			{
				get
				{
					CheckDisposed();
					return Request.Proxy;
				}
				set
				{
					CheckDisposed();
					Request.Proxy = value;
				}
			}
		}

		#endregion
		#region WebResponseWrapper Class

		/// <summary>
		/// Uses the same factory-bound disposal as the request wrapper; disposing it closes the
		/// underlying response.
		/// </summary>
		private class WebResponseWrapper : DisposableObject, IWebResponse
		{
			protected ILogger Logger { get; }

			private WebRequestFactory WebRequestFactory { get; set; }
			protected WebResponse Response { get; private set; }

			public WebResponseWrapper(WebRequestFactory webRequestFactory, WebResponse response)
			{
				Guard.Argument.IsNotNull(webRequestFactory, "webRequestFactory");
				Guard.Argument.IsNotNull(response, "response");
				WebRequestFactory = webRequestFactory;
				Logger = WebRequestFactory.LogManager.GetLogger(GetType());

				Response = response;
			}

			protected override void OnDisposed()
			{
				Response.Close();
				WebRequestFactory = null;
				Response = null;

				base.OnDisposed();
			}

			protected new void CheckDisposed()
			{
				if (!IsDisposed)
				{
					if (WebRequestFactory == null || WebRequestFactory.IsDisposed)
					{
						Dispose();
					}
				}
				base.CheckDisposed();
			}

			public long ContentLength
			{
				get
				{
					CheckDisposed();
					return Response.ContentLength;
				}
			}

			public string ContentType
			{
				get
				{
					CheckDisposed();
					return Response.ContentType;
				}
			}

			public WebHeaderCollection Headers
			{
				get
				{
					CheckDisposed();
					return Response.Headers;
				}
			}

			public Uri ResponseUri
			{
				get
				{
					CheckDisposed();
					return Response.ResponseUri;
				}
			}

			/// <summary>
			/// Streams are layered in this order: raw stream, optional buffering, then
			/// decompression, so decompression reads through the buffer.
			/// </summary>
			public Stream GetResponseStream()
			{
				CheckDisposed();

				var responseStream = Response.GetResponseStream();
				if (WebRequestFactory.Options.BufferResponseStreams)
				{
					// A buffer callback takes precedence over ResponseStreamBufferSize; it
					// receives the content length, and ReleaseBufferFunction, when set, later gets
					// that length together with the same buffer.
					if (WebRequestFactory.Options.GetBufferFunction != null)
					{
						var buffer = WebRequestFactory.Options.GetBufferFunction(ContentLength);
						var releaseFunc = WebRequestFactory.Options.ReleaseBufferFunction == null
							? (Action<byte[]>)null
							: b => WebRequestFactory.Options.ReleaseBufferFunction(ContentLength, b);
						responseStream = new ExtendedBufferedStream(responseStream, buffer, releaseFunc);
					}
					else if (WebRequestFactory.Options.ResponseStreamBufferSize > 0)
					{
						// A positive size (4096 by default) selects a BufferedStream; zero or a
						// negative size leaves the stream unbuffered.
						responseStream = new BufferedStream(responseStream, WebRequestFactory.Options.ResponseStreamBufferSize);
					}
				}

				if (Headers != null)
				{
					// Checks the enum header first, then the literal name; the substring test
					// checks gzip before deflate.
					var contentEncoding = Headers[HttpResponseHeader.ContentEncoding] ?? Headers["Content-Encoding"];
					if (contentEncoding?.Contains("gzip") == true)
					{
						responseStream = new Ionic.Zlib.GZipStream(responseStream, CompressionMode.Decompress);
					}
					else if (contentEncoding?.Contains("deflate") == true)
					{
						// Two bytes are discarded before DeflateStream, which expects raw deflate
						// data; this fits a zlib-wrapped body, whose two-byte header comes before
						// that data.
						responseStream.ReadByte();
						responseStream.ReadByte();
						responseStream = new Ionic.Zlib.DeflateStream(responseStream, CompressionMode.Decompress);
					}
				}

				return responseStream;
			}

			public IPromise<Stream> GetResponseStreamDeferred()
			{
				// Already resolved when returned, because the stream is obtained synchronously on
				// the calling thread.
				return Promise.FromValue(GetResponseStream());
			}
		}

		#endregion
		#region HttpWebResponseWrapper Class

		private class HttpWebResponseWrapper : WebResponseWrapper, IHttpWebResponse
		{
			public HttpWebResponse HttpWebResponse
			{
				get { return Response as HttpWebResponse; }
			}

			public HttpWebResponseWrapper(WebRequestFactory webRequestFactory, HttpWebResponse response)
				: base(webRequestFactory, response)
			{ }

			public HttpStatusCode StatusCode
			{
				get
				{
					CheckDisposed();
					// Returns 0 rather than throwing when the held response is not an
					// HttpWebResponse.
					return HttpWebResponse == null ? 0 : HttpWebResponse.StatusCode;
				}
			}
		}

		#endregion
		#region FtpWebResponseWrapper Class

		private class FtpWebResponseWrapper : WebResponseWrapper, IFtpWebResponse
		{
			public FtpWebResponse FtpWebResponse
			{
				get { return Response as FtpWebResponse; }
			}

			public FtpWebResponseWrapper(WebRequestFactory webRequestFactory, FtpWebResponse response)
				: base(webRequestFactory, response)
			{ }

			public FtpStatusCode StatusCode
			{
				get
				{
					CheckDisposed();
					// Returns 0 when the held response is not an FtpWebResponse.
					return FtpWebResponse == null ? 0 : FtpWebResponse.StatusCode;
				}
			}
		}

		#endregion
		#region FileWebResponseWrapper Class

		private class FileWebResponseWrapper : WebResponseWrapper, IFileWebResponse
		{
			public FileWebResponse FileWebResponse
			{
				get { return Response as FileWebResponse; }
			}

			public FileWebResponseWrapper(WebRequestFactory webRequestFactory, FileWebResponse response)
				: base(webRequestFactory, response)
			{ }
		}

		#endregion
	}
}
