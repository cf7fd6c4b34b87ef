/*
 * Refers to a resource served over the web and produces a local file path for it on demand.
 * GetResidentPathDeferred goes through the owning provider's promise cache for this metadata. The
 * promise it builds sends a request, then either uses a path the response already downloaded to or
 * copies the response stream into a file under the provider's LocalDirectory. While copying it
 * reports progress through the deferred at the head of the chain. Cancellation is checked before
 * the request, before the file is opened and on every chunk, and the stream and response are
 * disposed however the copy ends.
 */
using System;
using System.IO;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources.ResourceProviders.Web
{
	/// <summary>
	/// Represents a reference to a web resource, resident or not resident.
	/// </summary>
	public class WebResourceInfo : IResourceInfo
    {
        /// <summary>
        /// The logger.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// The relative path to the resource.
        /// </summary>
        public string ResourceRelativePath { get; }

        /// <summary>
        /// The URI to the resource in the provider.
        /// </summary>
        public Uri Uri { get; }

        /// <summary>
        /// The web resource provider.
        /// </summary>
        protected WebResourceProvider WebResourceProvider { get; }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        public WebResourceInfo(WebResourceProvider webResourceProvider, IResourceMetadata resourceMetadata, string resourceRelativePath, Uri uri, ILogManager logManager = null)
        {
            Guard.Argument.IsNotNull(webResourceProvider, "webResourceProvider");
            Guard.Argument.IsNotNull(resourceMetadata, "resourceMetadata");
            Guard.Argument.IsNotNullOrEmpty(resourceRelativePath, "resourceRelativePath");
            Guard.Argument.IsNotNullOrEmpty(uri.ToString(), "uri");

            this.Metadata = resourceMetadata;
            this.ResourceRelativePath = resourceRelativePath;
            this.Uri = uri;
            this.WebResourceProvider = webResourceProvider;
            // Uses the given log manager or the current one, and falls back to NullLogger so that
            // Logger is never null.
            this.Logger = (logManager ?? LogManager.Current)?.GetLogger<WebResourceInfo>() ?? Logging.NullLogger.Instance;
        }

        /// <inheritdoc />
        public bool IsResident
        {
            get
            {
                // Always reports not resident; a local copy is obtained through
                // GetResidentPathDeferred instead.
                return false;
            }
        }

        /// <inheritdoc />
        public IResourceMetadata Metadata { get; }

        /// <inheritdoc />
        public IPromise<string> GetResidentPathDeferred(System.Threading.CancellationToken cancellationToken)
        {
            // Asks the provider's promise cache for the entry keyed by this metadata and passes a
            // factory that builds the download promise. Whenever that factory runs, the token
            // captured is the one from this call.
            return WebResourceProvider.GetResidentPathPromiseCache.Get(Metadata, () => CreateGetResidentPathPromise(cancellationToken), true);
        }


        private IPromise<string> CreateGetResidentPathPromise(System.Threading.CancellationToken cancellationToken)
        {
            // This deferred is both the start of the chain and the channel for the progress
            // notifications raised while bytes are copied.
            var progress = new Deferred<IWebResponse>();

            return progress
                .WaitFor(() =>
                {
                    // Checked before the request is created, so an already cancelled token never
                    // starts a download.
                    cancellationToken.ThrowIfCancellationRequested();
                    Logger.Trace("Downloading \"{0}\" from \"{1}\".", Metadata.ResourceId, Uri);

                    return WebResourceProvider.WebRequestFactory.Create(Uri).GetResponseDeferred();
                })

                .ThenWaitFor(response =>
                {
                    // return the response if it has already been streamed to a file.
                    var downloadedResponse = response as IDownloadedWebResponse;
                    // A response that was already streamed to disk is used as it is: its path
                    // becomes the result and no local copy is written.
                    if (downloadedResponse != null && !string.IsNullOrEmpty(downloadedResponse.DownloadedPath))
                    {
                        Logger.Debug("Response for resource \"{0}\" ({1}) already available at \"{2}\".", Metadata.ResourceId, Uri.ToString(), downloadedResponse.DownloadedPath);
                        return Promise.FromValue(downloadedResponse.DownloadedPath);
                    }

                    return response.GetResponseStreamDeferred()
                        .Then(stream =>
                        {
                            try
                            {
                                // The total size comes from the metadata when it carries one;
                                // otherwise 0 is passed as the size.
                                var makeResidentProgress = new MakeResourceResidentProgress((Metadata as IResourceMetadataWithSize)?.Size ?? 0);
                                cancellationToken.ThrowIfCancellationRequested();
                                // The local file lives at the provider's LocalDirectory combined
                                // with the relative path, and its parent directory is created
                                // first so that FileStream can open it.
                                var localPath = PathUtils.Combine(WebResourceProvider.LocalDirectory, ResourceRelativePath);
                                Directory.CreateDirectory(Path.GetDirectoryName(localPath));

                                Logger.Debug("Downloading \"{0}\" from \"{1}\" to \"{2}\".", Metadata.ResourceId, Uri, localPath);

                                // FileMode.Create overwrites any existing file at this path, and
                                // FileShare.None keeps other opens out while the file is written.
                                using (var fs = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    var bufferSize = WebResourceProvider.DownloadBufferSize;
                                    var buffer = new byte[WebResourceProvider.DownloadBufferSize];
                                    long count = 0;

                                    // Reads until Read returns 0. Example: with a 4096-byte buffer
                                    // and a 10000-byte body read in full chunks, the loop writes
                                    // 4096, 4096 and 1808 bytes. Count goes 4096, 8192, 10000, and
                                    // progress is notified three times.
                                    int bytesRead = stream.Read(buffer, 0, bufferSize);
                                    while (bytesRead > 0)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        fs.Write(buffer, 0, bytesRead);
                                        count += bytesRead;
                                        makeResidentProgress.AddResidentBytes(bytesRead);
                                        progress.Notify(makeResidentProgress);
                                        bytesRead = stream.Read(buffer, 0, bufferSize);
                                        Logger.Trace("Downloading \"{0}\": {1} byte{2}.", Metadata.ResourceId, count, StringUtils.Pluralize(count));
                                    }
                                    
                                    Logger.Trace("Downloaded \"{0}\": {1} byte{2}.", Metadata.ResourceId, count, StringUtils.Pluralize(count));
                                }

                                return localPath;
                            }
                            catch (Exception exc)
                            {
                                // Logs and rethrows so that the promise chain fails with the
                                // original exception.
                                Logger.Error("Error downloading \"{0}\": {1}", Metadata.ResourceId, exc);
                                throw;
                            }
                            finally
                            {
                                // Runs on success, on failure and on cancellation, so the stream
                                // and the response are released however the copy ends.
                                stream?.Dispose();
                                response?.Dispose();
                            }
                        });
                });

        }
        
		
    }
}
