/*
 * Serves resources from a web server. Each resource's address is the formatter's path resolved
 * against the base URL. Lookups return a WebResourceInfo that receives this provider, giving it
 * access to its settings, local directory and shared promise cache. IsResident always returns
 * false, and the local directory defaults to the system temp path.
 */
using System;
using System.IO;
using System.IO.Compression;
using static Turbine.Guard;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Resources.ResourceProviders.Caching;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;

namespace Turbine.Resources.ResourceProviders.Web
{
	public class WebResourceProvider
		: IResourceProvider
	{
		/// <summary>
		/// The property initializer using this value is always replaced by the constructor
		/// argument, whose default is 4096.
		/// </summary>
		public const int DefaultDownloadBufferSize = 262144;
		internal IPromiseCache<IResourceMetadata, string> GetResidentPathPromiseCache { get; } =
			new ThreadSafePromiseCache<IResourceMetadata, string>();
		protected ILogManager LogManager { get; }
		protected ILogger Logger { get; }
		public Uri BaseUrl { get; }
		public IWebRequestFactory WebRequestFactory { get; }
		public IResourcePathFormatter ResourcePathFormatter { get; }
		public string LocalDirectory { get; }
		public int DownloadBufferSize { get; } = DefaultDownloadBufferSize;

		public WebResourceProvider(
			string baseUriString,
			IWebRequestFactory webRequestFactory,
			IResourcePathFormatter resourcePathFormatter,
			string localDirectory = null,
			int downloadBufferSize = 4096,
			ILogManager logManager = null)
			: this(
				new Uri(baseUriString),
				webRequestFactory,
				resourcePathFormatter,
				localDirectory,
				downloadBufferSize,
				logManager)
		{
		}

		public WebResourceProvider(
			Uri baseUri,
			IWebRequestFactory webRequestFactory,
			IResourcePathFormatter resourcePathFormatter,
			string localDirectory = null,
			int downloadBufferSize = 4096,
			ILogManager logManager = null)
		{
			Argument.IsNotNullOrEmpty(baseUri.ToString(), nameof(baseUri));
			Argument.IsNotNull(webRequestFactory, nameof(webRequestFactory));
			Argument.IsNotNull(resourcePathFormatter, nameof(resourcePathFormatter));
			// A null directory is allowed and means the temp path; an empty string is rejected.
			if (localDirectory != null) Argument.IsNotNullOrEmpty(localDirectory, nameof(localDirectory));
			this.BaseUrl = baseUri;
			this.WebRequestFactory = webRequestFactory;
			this.ResourcePathFormatter = resourcePathFormatter;
			this.LocalDirectory = localDirectory ?? Path.GetTempPath();
			this.DownloadBufferSize = downloadBufferSize;
			this.LogManager = logManager ?? Turbine.Logging.LogManager.Current;
			this.Logger = this.LogManager?.GetLogger<WebResourceProvider>() ?? NullLogger.Instance;
		}

		#region Temporary Directory
		/// <summary>
		/// Empties LocalDirectory, which by default is the system temp directory.
		/// </summary>
		public void ClearTemporaryDirectory()
		{
			DirectoryUtils.EnsureCleanDirectory(this.LocalDirectory);
		}
		#endregion

		public bool IsResident(IResourceMetadata resourceMetadata)
		{
			return false;
		}

		/// <summary>
		/// Returns a new info on every call without contacting the server here.
		/// </summary>
		public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
		{
			var resourcePath = this.ResourcePathFormatter.GetResourcePath(resourceMetadata);
			// Relative resolution follows the URI standard. With a base ending in "/res/" and path
			// "tex.3", the result ends in "/res/tex.3". Without the trailing slash, the segment
			// "res" is replaced.
			var resourceUri = new Uri(this.BaseUrl, resourcePath);
			return new WebResourceInfo(
				webResourceProvider: this,
				resourceMetadata: resourceMetadata,
				resourceRelativePath: resourcePath,
				uri: resourceUri,
				logManager: this.LogManager);
		}
	}
}
