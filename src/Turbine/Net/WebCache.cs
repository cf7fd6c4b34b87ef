/*
 * Caches HTTP(S) responses as files under a cache directory and revalidates them with conditional
 * requests. CreateCachingWebRequest wraps a request in CachedWebRequest, which copies stored ETag
 * and Last-Modified values into If-None-Match and If-Modified-Since headers before the request
 * goes out. The response comes back wrapped in CachedWebResponse, whose body stream goes through
 * ProcessResponseStream. A 304 is served from the stored file; a fresh body is written to disk
 * with a ".cache-info" sidecar of "etag|lastModified|contentType", then reopened for reading. Sync
 * and deferred paths share that logic, and cacheLock serializes the check-and-write step.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Turbine.ComponentModel;
using Turbine.IO;
using Turbine.Threading.Deferrable;

namespace Turbine.Net
{
	public class WebCache
	{
		#region Constants

		/// <summary>
		/// Splits sidecar fields; the writer hard-codes the second '|' in its format string, so
		/// this constant and that literal must change together.
		/// </summary>
		private const char MetadataSeparator = '|';

		// HTTP Header constants. WHY do we have to do this ourselves, non?
		private const string IfModifiedSinceHeader = "If-Modified-Since";
		private const string IfNoneMatchHeader = "If-None-Match";
		// ReSharper disable once InconsistentNaming
		private const string ETagHeader = "ETag";
		private const string LastModifiedHeader = "Last-Modified";

		/// <summary>
		/// Appended to the body path, so each body file has its metadata alongside it.
		/// </summary>
		private const string CacheMetadataExtension = ".cache-info";
		#endregion

		public WebCacheOptions Options { get; }

		/// <summary>
		/// Guards one instance's compare-then-write in ProcessResponseStream; separate WebCache
		/// instances sharing a directory do not share it.
		/// </summary>
		private object cacheLock = new object();

		#region Helpers

		private static MethodInfo addInternalMethodInfo;

		/// <summary>
		///     Static constructor to initialize internal members.
		/// </summary>
		static WebCache()
		{
			// WebHeaderCollection refuses restricted headers through its public indexer on older
			// runtimes, so a non-public two-argument SetInternal or AddInternal is looked up once
			// here; where neither exists, the public indexer takes them.
			addInternalMethodInfo =
				typeof (WebHeaderCollection)
					.GetTypeInfo()
					.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
					.Where(methodInfo => (methodInfo.Name.Equals("SetInternal") || methodInfo.Name.Equals("AddInternal"))
					                     && methodInfo.GetParameters().Length == 2)
					.FirstOrDefault();
		}

		#endregion

		#region Construction

		/// <summary>
		/// Rejects null options or an empty CacheDirectory, then creates the directory so later
		/// writes find it.
		/// </summary>
		public WebCache(WebCacheOptions webCacheOptions)
		{
			Guard.Argument.IsNotNull(webCacheOptions, nameof(webCacheOptions));
			Guard.Argument.IsNotNullOrEmpty(webCacheOptions.CacheDirectory, "CacheDirectory");

			Options = webCacheOptions.ToSealed();

			DirectoryUtils.EnsureDirectory(Options.CacheDirectory);
		}

		#endregion

		#region DefaultX Members

		/// <summary>
		/// The scheme is lowered first, so "HTTPS" passes while "file" or "ftp" do not.
		/// </summary>
		public static bool DefaultShouldCache(IWebRequest webRequest)
		{
			string scheme = webRequest.RequestUri.Scheme.ToLowerInvariant();
			return scheme.Equals("http") || scheme.Equals("https");
		}

		/// <summary>
		/// Returning false sends every request to the network, with the stored copy used only after
		/// a 304.
		/// </summary>
		public static bool DefaultLoadDirectlyFromCache(IWebRequest webRequest)
		{
			return false;
		}

		public static string DefaultNameGenerator(Uri uri)
		{
			return $"{uri.Host}/{uri.LocalPath}";
		}
		#endregion

		#region Public Members

		/// <summary>
		/// Bodies and sidecars both live in this directory, so they are reset together.
		/// </summary>
		public void Clear()
		{
			DirectoryUtils.EnsureCleanDirectory(Options.CacheDirectory);
		}

		public IWebRequest CreateCachingWebRequest(IWebRequest webRequest)
		{
			// A null ShouldCache turns into false through ?. and ??, so the request comes back
			// unwrapped.
			if (Options.ShouldCache?.Invoke(webRequest) ?? false)
			{
				return new CachedWebRequest(this, webRequest);
			}

			return webRequest;
		}

		public string GetCachedPath(Uri uri)
		{
			return PathUtils.Combine(Options.CacheDirectory, Options.CacheNameGenerator(uri));
		}

		/// <summary>
		/// Checks only the body file; a body without a sidecar still counts as cached.
		/// </summary>
		public bool IsCached(Uri uri)
		{
			return File.Exists(GetCachedPath(uri));
		}

        public bool DeleteCacheEntry(Uri uri)
        {
            // The sidecar goes first, so metadata is never left pointing at a body that was
            // removed. The return value reports the body deletion only.
            FileUtils.Delete(GetCachedPath(uri) + CacheMetadataExtension, true);
            return FileUtils.Delete(GetCachedPath(uri), true);
        }
		#endregion

		#region Internal Members

		private bool TryGetCacheInfo(string cachePath, out string etag, out string lastModified)
		{
			string cacheMetadataPath = cachePath + CacheMetadataExtension;
			if (File.Exists(cacheMetadataPath))
			{
				// At most three parts, so a content type containing '|' stays whole. For example,
				// "e1|Mon|text/html" gives etag "e1" and lastModified "Mon". The text "|" gives
				// two empty strings and still succeeds.
				string[] metadata = File.ReadAllText(cacheMetadataPath).Split(new[] {MetadataSeparator}, 3);
				if (metadata.Length >= 2)
				{
					etag = metadata[0];
					lastModified = metadata[1];

					return true;
				}
			}

			etag = null;
			lastModified = null;

			return false;
		}

		/// <summary>
		/// Empty or missing values add no header, and with no sidecar the server sees an
		/// unconditional request and returns a full body.
		/// </summary>
		private void WriteCacheHeaders(IWebRequest webRequest)
		{
			string cachePath = GetCachedPath(webRequest.RequestUri);
			string etag;
			string lastModified;
			if (TryGetCacheInfo(cachePath, out etag, out lastModified))
			{
				if (!string.IsNullOrEmpty(etag))
				{
					SetCacheHeader(webRequest, IfNoneMatchHeader, etag);
				}

				if (!string.IsNullOrEmpty(lastModified))
				{
					SetCacheHeader(webRequest, IfModifiedSinceHeader, lastModified);
				}
			}
		}

		private static void SetCacheHeader(IWebRequest webRequest, string name, string value)
		{
			if (addInternalMethodInfo != null)
			{
				addInternalMethodInfo.Invoke(webRequest.Headers, new object[] {name, value});
			}
			else
			{
				webRequest.Headers[name] = value;
			}
		}

		/// <summary>
		/// Returns null to fall through to the network when the option declines, the sidecar is
		/// missing, or it lacks a third (content type) part.
		/// </summary>
		private IWebResponse TryGetFastResponse(IWebRequest request)
		{
			if (!Options.LoadDirectlyFromCache(request))
				return null;

			string path = GetCachedPath(request.RequestUri);
			string metadataPath = path + CacheMetadataExtension;
			if(!File.Exists(metadataPath))
				return null;

			string[] metadata = File.ReadAllText(metadataPath).Split(new [] {MetadataSeparator}, 3);
			if(metadata.Length < 3)
				return null;

			string contentType = metadata[2];

			var headers = new WebHeaderCollection();
			// Marks the response so callers can tell it never reached the network.
			headers["X-Loaded-From-Cache"] = "true";

			return new DirectFileWebResponse(path, request.RequestUri, contentType, headers);
		}

		private IWebResponse GetResponse(IWebRequest request)
		{
			IWebResponse fastResponse = TryGetFastResponse(request);
			if (fastResponse != null)
				return fastResponse;

			// Uses the inner request; the CachedWebResponse wrapper sends the body through
			// ProcessResponseStream.
			return new CachedWebResponse(this, request.RequestUri, request.GetResponse());
		}

		private IPromise<IWebResponse> GetResponseDeferred(IWebRequest request)
		{
			IWebResponse fastResponse = TryGetFastResponse(request);
			if (fastResponse != null)
				return Promise.FromValue(fastResponse);

			// Deferred twin of GetResponse with the same fast-path check first.
			return request.GetResponseDeferred()
				.Then(response => (IWebResponse) new CachedWebResponse(this, request.RequestUri, response));
		}

		private Stream ProcessResponseStream(Uri requestUri, IHttpWebResponse response, Stream stream)
		{
			string cachePath = GetCachedPath(requestUri);
			// A 304 means the server confirmed the stored copy, so the file body is returned
			// instead of the empty network body.
			if (response.StatusCode == HttpStatusCode.NotModified)
			{
				return File.OpenRead(cachePath);
			}

			string etag = response.Headers[ETagHeader];
			string lastModified = response.Headers[LastModifiedHeader];
			// With neither validator there is nothing to revalidate later, so the body passes
			// through uncached.
			if (string.IsNullOrEmpty(etag) && string.IsNullOrEmpty(lastModified))
			{
				return stream;
			}

			lock (cacheLock) // There are cases when we will determine a file to be in cache but then it won't actually exist
			{
				// Has the cache already been updated?
				string cachedEtag = null;
				string cachedLastModified = null;
				if (TryGetCacheInfo(cachePath, out cachedEtag, out cachedLastModified))
				{
					// Another response already stored this exact version. string.Equals treats two
					// nulls as equal, so a missing ETag still matches a missing one.
					if (string.Equals(etag, cachedEtag) && string.Equals(lastModified, cachedLastModified) && File.Exists(cachePath))
					{
						try
						{
							return File.OpenRead(cachePath);
						}
						catch // Something bad happened
						{
							// The network stream has not been read yet, so it can still serve the
							// caller.
							return stream;
						}
					}
				}

				// Ensure the cache directory exists
				DirectoryUtils.EnsureDirectory(Path.GetDirectoryName(cachePath));

				// Write the response stream to the cache file
				FileStream file;
				try
				{
					// FileShare.None makes a concurrent open of the same path fail with
					// IOException, handled just below.
					file = File.Open(cachePath, FileMode.Create, FileAccess.Write, FileShare.None);
				}
				catch (IOException)
				{
					// This can happen if we're downloading the same file more than once at a time
					return stream;
				}

				try
				{
					// Disposing the file before the sidecar is written and before reopening
					// releases the exclusive handle.
					using (file)
						stream.StreamTo(file);
				}
				catch
				{
					// A partly written file must not remain beside metadata that marks it valid.
					File.Delete(cachePath + CacheMetadataExtension);
					File.Delete(cachePath);
					throw;
				}

				// Write the cache information
				File.WriteAllText(cachePath + CacheMetadataExtension,
					string.Format("{0}{1}{2}|{3}", etag, MetadataSeparator, lastModified, response.ContentType));

				// StreamTo has consumed the network stream, so the caller reads the freshly
				// written file instead.
				return File.OpenRead(cachePath);
			}
		}

		private Stream GetResponseStream(Uri requestUri, IHttpWebResponse response)
		{
			// Fetch the users response stream
			Stream stream = response.GetResponseStream();

			return ProcessResponseStream(requestUri, response, stream);
		}

		private IPromise<Stream> GetResponseStreamDeferred(Uri requestUri, IHttpWebResponse response)
		{
			// Fetch the users response stream
			return response.GetResponseStreamDeferred().Then(stream => ProcessResponseStream(requestUri, response, stream));
		}

		/// <summary>
		/// Adds conditional headers before sending. requestStreamOpen records that they were
		/// already written when the body stream was opened, so GetResponse does not set them again.
		/// </summary>
		private class CachedWebRequest : WebRequestDecorator
		{
			#region Fields
			private bool requestStreamOpen;

			#endregion

			#region Properties

			public WebCache WebCache { get; }

			#endregion

			public CachedWebRequest(WebCache webCache, IWebRequest baseWebRequest) : base(baseWebRequest)
			{
				Guard.Argument.IsNotNull(webCache, nameof(webCache));

				WebCache = webCache;
			}

			public override IWebResponse GetResponse()
			{
				if (!requestStreamOpen)
				{
					WebCache.WriteCacheHeaders(this);
				}

				try
				{
					// Passing baseWebRequest rather than this keeps WebCache.GetResponse from
					// calling back into this override.
					return WebCache.GetResponse(baseWebRequest);
				}
				catch (HttpWebResponseException exc)
				{
					// A 304 can arrive as an exception; wrapping its response routes the body
					// through ProcessResponseStream, which serves the stored file.
					if (exc.StatusCode == HttpStatusCode.NotModified)
					{
						return new CachedWebResponse(WebCache, RequestUri, exc.WebResponse);
					}
					else
					{
						throw;
					}
				}
			}

			public override IPromise<IWebResponse> GetResponseDeferred()
			{
				if (!requestStreamOpen)
				{
					WebCache.WriteCacheHeaders(this);
				}
				
				return WebCache.GetResponseDeferred(baseWebRequest)
					.Catch<IWebResponse, HttpWebResponseException>(exc =>
					{
						if (exc.StatusCode == HttpStatusCode.NotModified)
						{
							return new CachedWebResponse(WebCache, RequestUri, exc.WebResponse);
						}

						// Rethrows inside the promise so other failures reject it as before.
						throw exc; // Convert back to task behavior
					});
			}

			public override Stream GetRequestStream()
			{
				WebCache.WriteCacheHeaders(this);

				requestStreamOpen = true;

				return base.GetRequestStream();
			}

			public override IPromise<Stream> GetRequestStreamDeferred()
			{
				WebCache.WriteCacheHeaders(this);
				
				requestStreamOpen = true;
	
				return base.GetRequestStreamDeferred();
			}
		}

		/// <summary>
		/// Only IHttpWebResponse bases go through the cache, since status code and headers are
		/// needed; other responses pass straight through.
		/// </summary>
		private class CachedWebResponse : WebResponseDecorator
		{
			#region Properties

			public WebCache WebCache { get; }

			public Uri RequestUri { get; }

			#endregion

			public CachedWebResponse(WebCache webCache, Uri requestUri, IWebResponse baseWebResponse) : base(baseWebResponse)
			{
				Guard.Argument.IsNotNull(webCache, nameof(webCache));

				WebCache = webCache;
				RequestUri = requestUri;
			}

			public override Stream GetResponseStream()
			{
				var httpWebResponse = baseWebResponse as IHttpWebResponse;
				if (httpWebResponse != null)
				{
					return WebCache.GetResponseStream(RequestUri, httpWebResponse);
				}

				return base.GetResponseStream();
			}

			public override IPromise<Stream> GetResponseStreamDeferred()
			{
				var httpWebResponse = baseWebResponse as IHttpWebResponse;
				if (httpWebResponse != null)
				{
					return WebCache.GetResponseStreamDeferred(RequestUri, httpWebResponse);
				}

				return base.GetResponseStreamDeferred();
			}
		}

		#endregion
	}

	/// <summary>
	/// Settings for WebCache, defaulting to its Default* delegates; the copy constructor behind
	/// Clone copies all four values, with delegates shared by reference.
	/// </summary>
	public class WebCacheOptions : SealableObject, ICloneable
	{
		#region Fields

		private string cacheDirectory;
		private Func<IWebRequest, bool> shouldCache = WebCache.DefaultShouldCache;
		private Func<IWebRequest, bool> loadDirectlyFromCache = WebCache.DefaultLoadDirectlyFromCache;
		private Func<Uri, string> cacheNameGenerator = WebCache.DefaultNameGenerator;
		#endregion

		#region Properties

		public string CacheDirectory
		{
			get { return cacheDirectory; }
			set { SetProperty(ref cacheDirectory, value); }
		}

		public Func<IWebRequest, bool> ShouldCache
		{
			get { return shouldCache; }
			set { SetProperty(ref shouldCache, value); }
		}

		public Func<IWebRequest, bool> LoadDirectlyFromCache
		{
			get { return loadDirectlyFromCache; }
			set { SetProperty(ref loadDirectlyFromCache, value); }
		}

		public Func<Uri, string> CacheNameGenerator
		{
			get { return cacheNameGenerator; }
			set { SetProperty(ref cacheNameGenerator, value); }
		}

		#endregion

		#region Construction

		public WebCacheOptions()
		{
		}

		protected WebCacheOptions(WebCacheOptions copy)
		{
			CacheDirectory = copy.CacheDirectory;
			CacheNameGenerator = copy.CacheNameGenerator;
			ShouldCache = copy.ShouldCache;
			LoadDirectlyFromCache = copy.LoadDirectlyFromCache;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public WebCacheOptions Clone()
		{
			return new WebCacheOptions(this);
		}

		#endregion
	}
}
