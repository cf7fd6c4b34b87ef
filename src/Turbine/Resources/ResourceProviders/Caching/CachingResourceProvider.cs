/*
 * Decorates another resource provider with a file cache in a local directory. Cached file names
 * come from the path formatter. A cached copy counts only if the file exists and, when the
 * metadata carries a size, has exactly that length. Lookups return wrapper infos that read the
 * cache first and fill it on a miss through CacheFile. Clean walks the cache directory on a
 * thread-pool thread, deleting the files the options select, and reports the outcome through a
 * deferred promise.
 */
using System;
using System.IO;
using System.Threading;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Resources.ResourcePathFormatters;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;

namespace Turbine.Resources.ResourceProviders.Caching
{
	public class CachingResourceProvider
		: ResourceProviderDecorator
	{
		/// <summary>
		/// Carries the deferred and the options to the thread-pool callback, which takes a single
		/// object argument.
		/// </summary>
		struct CacheCleanupState
		{
			public Deferred DeferredOperation { get; }
			public CacheCleanupOptions Options { get; }

			public CacheCleanupState(CacheCleanupOptions options)
				: this(null, options)
			{
			}

			public CacheCleanupState(Deferred deferredOperation, CacheCleanupOptions options)
			{
				this.DeferredOperation = deferredOperation;
				this.Options = options;
			}
		}

		/// <summary>
		/// Counters for one cleanup pass, with end values derived from them. For example, 10 files
		/// of 5000 bytes with 3 removed totaling 1200 bytes leaves 7 files and 3800 bytes.
		/// </summary>
		class CacheCleanupMetrics
		{
			public int StartResourceCount { get; set; }
			public int StartDirectoryCount { get; set; }
			public long StartBytes { get; set; }
			public int RemovedCount { get; set; }
			public long RemovedBytes { get; set; }
			public int EndResourceCount => this.StartResourceCount - this.RemovedCount;
			public long EndBytes => this.StartBytes - this.RemovedBytes;
		}

		/// <summary>
		/// Shared with the resource info wrappers so that fetches for the same metadata go through
		/// one promise cache.
		/// </summary>
		internal IPromiseCache<IResourceMetadata, string> GetResidentPathPromiseCache { get; } =
			new ThreadSafePromiseCache<IResourceMetadata, string>();

		protected ILogManager LogManager { get; }
		protected ILogger Logger { get; }
		public string CacheDirectory { get; }
		public CacheOperation CacheOperation { get; }
		public IResourcePathFormatter CachePathFormatter { get; }
		
		/// <summary>
		/// Defaults to copying files into the cache and naming them id.version.
		/// </summary>
		public CachingResourceProvider(string cacheDirectory, IResourceProvider target, ILogManager logManager = null)
			: this(cacheDirectory, CacheOperation.Copy, FileVersionResourcePathFormatter.Default, target, logManager)
		{
		}

		public CachingResourceProvider(
			string cacheDirectory,
			CacheOperation cacheOperation,
			IResourceProvider target,
			ILogManager logManager = null)
			: this(cacheDirectory, cacheOperation, FileVersionResourcePathFormatter.Default, target, logManager)
		{
		}

		public CachingResourceProvider(
			string cacheDirectory,
			CacheOperation cacheOperation,
			IResourcePathFormatter cachePathFormatter,
			IResourceProvider target,
			ILogManager logManager = null)
			: base(target)
		{
			Guard.Argument.IsNotNullOrEmpty(cacheDirectory, nameof(cacheDirectory));
			Guard.Argument.IsNotNull(cachePathFormatter, nameof(cachePathFormatter));
			Guard.Argument.IsNotNull(target, nameof(target));
			this.CacheDirectory = cacheDirectory;
			this.CacheOperation = cacheOperation;
			this.CachePathFormatter = cachePathFormatter;
			this.LogManager = logManager ?? Turbine.Logging.LogManager.Current;
			this.Logger = this.LogManager?.GetLogger<CachingResourceProvider>() ?? NullLogger.Instance;
		}
		
		public void Clear()
		{
			DirectoryUtils.EnsureCleanDirectory(this.CacheDirectory);
		}

		/// <summary>
		/// Joins the formatter's relative path to the cache directory. With the default formatter,
		/// id "tex" and version 3 give CacheDirectory/tex.3.
		/// </summary>
		internal string GetCachedPath(IResourceMetadata resourceMetadata)
		{
			var resourceFilename = this.CachePathFormatter.GetResourcePath(resourceMetadata);
			return PathUtils.Combine(this.CacheDirectory, resourceFilename);
		}

		public bool IsCached(IResourceMetadata resourceMetadata)
		{
			var cachedResourcePath = this.GetCachedPath(resourceMetadata);
			Guard.State.IsNotNullOrEmpty(cachedResourcePath, "cachedResourcePath");
			if (!File.Exists(cachedResourcePath))
				return false;

			// Validate resource size is the same, if possible.
			var resourceMetadataWithSize = resourceMetadata as IResourceMetadataWithSize;
			if (resourceMetadataWithSize != null)
			{
				var cachedResourceFileInfo = new FileInfo(cachedResourcePath);
				var cachedResourceSize = cachedResourceFileInfo.Length;
				// A length mismatch counts as not cached, so the wrappers fetch again and
				// CacheFile replaces the file.
				if (resourceMetadataWithSize.Size != cachedResourceSize)
				{
					this.Logger.Warn("The size of resource \"{0}\" in the cache does not match the metadata provided. Cached size is \"{1}\" and metadata size is \"{2}\".",
						resourceMetadata.ResourceId,
						cachedResourceSize,
						resourceMetadataWithSize.Size);
					return false;
				}
			}

			return true;
		}

		public string CacheFile(IResourceMetadata resourceMetadata, string sourcePath)
		{
			Guard.Argument.IsNotNull(resourceMetadata, nameof(resourceMetadata));
			Guard.Argument.IsNotNull(sourcePath, nameof(sourcePath));
			var cachedResourcePath = this.GetCachedPath(resourceMetadata);
			// Creates any subdirectory implied by the formatter's path before writing.
			Directory.CreateDirectory(Path.GetDirectoryName(cachedResourcePath));
			// File.Copy and File.Move throw if the target exists, so an existing copy is deleted
			// first.
			if (File.Exists(cachedResourcePath))
				FileUtils.Delete(cachedResourcePath, true);
			// Copy leaves the source file in place, while Move takes it away from the source
			// location.
			switch (this.CacheOperation)
			{
				case CacheOperation.Copy:
					File.Copy(sourcePath, cachedResourcePath);
					break;

				case CacheOperation.Move:
					File.Move(sourcePath, cachedResourcePath);
					break;
			}

			this.Logger.Trace("Cached resource \"{0}\" version \"{1}\".", resourceMetadata.ResourceId, resourceMetadata.Version);
			return cachedResourcePath;
		}

		/// <summary>
		/// Removes the cached copy, so IsCached returns false for this metadata until it is cached
		/// again.
		/// </summary>
		public void Evict(IResourceMetadata resourceMetadata)
		{
			var cachedResourcePath = this.GetCachedPath(resourceMetadata);
			Guard.State.IsNotNullOrEmpty(cachedResourcePath, "cachedResourcePath");
			FileUtils.Delete(cachedResourcePath, true);
			this.Logger.Trace("Evicted resource \"{0}\" version \"{1}\" from cache.", resourceMetadata.ResourceId, resourceMetadata.Version);
		}

		/// <summary>
		/// A valid cached copy counts as resident even when the target provider reports otherwise.
		/// </summary>
		public override bool IsResident(IResourceMetadata resourceMetadata)
		{
			return this.IsCached(resourceMetadata) || base.IsResident(resourceMetadata);
		}

		public override IResourceInfo GetResource(IResourceMetadata resourceMetadata)
		{
			// Builds a caching wrapper around whatever non-null info the target returns. The wrapper
			// constructors reject a null base info.
			var baseResourceInfo = base.GetResource(resourceMetadata);
			if (baseResourceInfo == null)
				return null;
			// Streamable infos get the streamable wrapper so callers can still stream, reading
			// from the cache when possible.
			var streamableResourceInfo = baseResourceInfo as IStreamableResourceInfo;
			if (streamableResourceInfo != null)
				return new CachingStreamableResourceInfo(this, streamableResourceInfo, this.LogManager);

			return new CachingResourceInfo(this, baseResourceInfo, this.LogManager);
		}

		public IPromise Clean(CacheCleanupOptions options)
		{
			Guard.Argument.IsNotNull(options, nameof(options));
			// Sealing fixes the options before the background pass reads them.
			options.Seal();

			// Guard against race condition with cache location deletion.
			if (!Directory.Exists(this.CacheDirectory))
				return Promise.Success;

			var deferred = new Deferred();
			var state = new CacheCleanupState(deferred, options);
			// The pass runs on the thread pool, and the returned promise settles when CleanCache
			// succeeds or fails.
			ThreadPool.QueueUserWorkItem(this.CleanCache, state);
			return deferred.Promise;
		}

		void CleanCache(object state)
		{
			// Unboxes the struct passed through QueueUserWorkItem.
			var cleanupState = (CacheCleanupState)state;
			var options = cleanupState.Options;
			var metrics = new CacheCleanupMetrics();
			this.Logger.Info("Starting cache cleanup of: {0}", this.CacheDirectory);
			try
			{
				var directoryInfo = new DirectoryInfo(this.CacheDirectory);
				this.CleanCacheDirectory(directoryInfo, options, metrics);
				// Succeed runs before the summary is logged.
				cleanupState.DeferredOperation?.Succeed();
				if (metrics.RemovedCount == 0)
					this.Logger.Info("Cache cleanup of \"{0}\" has completed.", this.CacheDirectory);
				else
				{
					// Placeholder indices follow the argument list: {1} and {2} are the start
					// values, {5} and {6} the removed values, and {3} and {4} the end values.
					this.Logger.Info(
						"Cache cleanup of \"{0}\" has completed.\r\n" +
						"  Before:  {1,10} resources, {2,12:N0} bytes\r\n" +
						"  Removed: {5,10} resources, {6,12:N0} bytes\r\n" +
						"  After:   {3,10} resources, {4,12:N0} bytes",
						this.CacheDirectory,
						metrics.StartResourceCount,
						metrics.StartBytes,
						metrics.EndResourceCount,
						metrics.EndBytes,
						metrics.RemovedCount,
						metrics.RemovedBytes);
				}
			}
			catch (Exception exc)
			{
				// A cancellation surfaces here as the exception from ThrowIfCancellationRequested
				// and fails the promise like any other error. Files deleted before that point stay
				// deleted.
				this.Logger.Error("Cache cleanup of \"{0}\" failed: {1}", this.CacheDirectory, exc);
				cleanupState.DeferredOperation?.Fail(exc);
			}
		}

		/// <summary>
		/// Walks recursively, handling the current directory's files first and then each
		/// subdirectory. StartResourceCount counts every file seen, whether or not its path parses
		/// as a resource.
		/// </summary>
		void CleanCacheDirectory(DirectoryInfo currentDirectory, CacheCleanupOptions options, CacheCleanupMetrics metrics)
		{
			var ct = options.CancellationToken;
			// Cancellation is checked once per directory and once per file.
			ct.ThrowIfCancellationRequested();
			metrics.StartDirectoryCount++;
			var fileInfos = currentDirectory.GetFiles();
			foreach (var fileInfo in fileInfos)
			{
				ct.ThrowIfCancellationRequested();

				// Parse the file to see if it could even be a resource.
				IResourceMetadata resourceMetadata = null;
				// Parses the path relative to the cache directory. A false
				// result leaves the metadata null.
				var cacheRoot = Path.GetFullPath(this.CacheDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				// Strips the cache root and normalizes separators to '/'. For example, root
				// C:\cache and file C:\cache\sub\tex.3 give "sub/tex.3", which the default
				// formatter parses as id "sub/tex", version 3.
				var relativePath = fileInfo.FullName.Substring(cacheRoot.Length)
					.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
					.Replace(Path.DirectorySeparatorChar, '/');
				this.CachePathFormatter.TryParseResourcePath(relativePath, out resourceMetadata);
				metrics.StartResourceCount++;
				metrics.StartBytes += fileInfo.Length;
				// && binds tighter than ||. An unparsed file is removed only when
				// RemoveUnknownFiles is set. A parsed one is removed only when
				// ShouldRemoveResource returns true, and a null predicate keeps it.
				if (resourceMetadata == null && options.RemoveUnknownFiles ||
					resourceMetadata != null &&
					(options.ShouldRemoveResource?.Invoke(resourceMetadata) ?? false))
				{
					metrics.RemovedCount++;
					metrics.RemovedBytes += fileInfo.Length;
					fileInfo.Delete();
					// The pass sleeps only after a deletion, so a pass that removes nothing never
					// pauses.
					Thread.Sleep(options.Throttle);
				}
			}

			var directories = currentDirectory.GetDirectories();
			foreach (var directory in directories)
				this.CleanCacheDirectory(directory, options, metrics);
		}
	}
}
