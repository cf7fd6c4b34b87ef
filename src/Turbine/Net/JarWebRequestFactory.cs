/*
 * Serves URIs that point into zip archives. Only URIs approved by Jar.IsSupportedPath become
 * requests; each one is split into a jar path and an entry path. On GetResponse, the request gets
 * the archive through the factory's GetArchive, finds the entry by exact file name, and returns a
 * response that streams the entry's decompressed content. With UseCache on, archives are kept per
 * jar path in a locked dictionary shared by every request from this factory. With it off, each
 * response opens its own archive and closes it when disposed. Request bodies are not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Ionic.Zip;
using Turbine.Diagnostics;
using Turbine.IO.Compression;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Threading.Deferrable;

namespace Turbine.Net {
    public class JarWebRequestFactory : BaseWebRequestFactory {

        public new JarWebRequestFactoryOptions Options => (JarWebRequestFactoryOptions)base.Options;

        /// <summary>
        /// When no options are given, a default instance is built before the base constructor's
        /// null guard runs, so UseCache starts out false.
        /// </summary>
        public JarWebRequestFactory(JarWebRequestFactoryOptions options = null)
            : base(options ?? new JarWebRequestFactoryOptions()) {
            // Default options are used when none are given.
            this.Logger.Debug("Created with caching {0}.", this.Options.UseCache ? "enabled" : "disabled");
        }

        private object archiveCacheLock = new object();
        /// <summary>
        /// Keyed by the exact JarPath string, so two different spellings of the same file are
        /// cached separately.
        /// </summary>
        private IDictionary<string, ZipFile> archiveCache = new Dictionary<string, ZipFile>();

        /// <summary>
        /// Later GetArchive calls reload the archives from disk.
        /// </summary>
        public void ClearCache() {
            lock(this.archiveCacheLock)
                this.archiveCache.Clear();
        }

        public ZipFile GetArchive(JarPathInfo jarPathInfo) {
            if(!Options.UseCache) {
                using(this.Logger.DebugTime("Loaded archive {1} in {0:hh\\:mm\\:ss}.", jarPathInfo.JarPath))
                    return Jar.GetArchive(jarPathInfo);
            }

            ZipFile archive = null;
            // The lookup and the load both happen under the lock. Concurrent requests for the same
            // jar load it only once, but loads of different jars wait for each other.
            lock(this.archiveCacheLock) {
                if(!this.archiveCache.TryGetValue(jarPathInfo.JarPath, out archive)) {
                    using(this.Logger.DebugTime("Loaded archive {1} in {0:hh\\:mm\\:ss}.", jarPathInfo.JarPath))
                        archive = Jar.GetArchive(jarPathInfo);
                    this.Logger.Debug("Caching archive: {0}.", jarPathInfo.JarPath);
                    this.archiveCache[jarPathInfo.JarPath] = archive;
                }
            }

            return archive;
        }

        /// <summary>
        /// Returning null lets the base Create return null, so an outer factory can try its other
        /// handlers.
        /// </summary>
        protected override IWebRequest CreateWebRequest(Uri address) {
            // Quit early if we can't handle the URI
            if(!Jar.IsSupportedPath(address)) return null;

            return new JarWebRequest(this, address, Jar.ParseUri(address));
        }

        /// <summary>
        /// Accept, Method, Headers and Timeout receive the base defaults but play no part in
        /// reading the entry.
        /// </summary>
        private class JarWebRequest : IWebRequest {
            private JarWebRequestFactory Factory { get; }
            private JarPathInfo JarPathInfo { get; set; }

            public string Accept { get; set; }
            public long ContentLength { get; set; }
            public string ContentType { get; set; }
            public System.Net.WebHeaderCollection Headers { get; set; }
            public string Method { get; set; }
            public Uri RequestUri { get; }
            public TimeSpan Timeout { get; set; }

            public JarWebRequest(JarWebRequestFactory factory, Uri requestUri, JarPathInfo jarPathInfo) {
                Guard.Argument.IsNotNull(factory, nameof(factory));
                Guard.Argument.IsNotNull(requestUri, nameof(requestUri));
                Guard.Argument.IsNotNull(jarPathInfo, nameof(jarPathInfo));

                Factory = factory;
                this.RequestUri = requestUri;
                this.JarPathInfo = jarPathInfo;
            }

            public Stream GetRequestStream() {
                throw new NotSupportedException();
            }

            public IPromise<Stream> GetRequestStreamDeferred() {
                return Promise<Stream>.FromException(new NotSupportedException());
            }

            public IWebResponse GetResponse() {
                var archive = Factory.GetArchive(JarPathInfo);
                if(archive == null)
                    throw new FileWebResponseException(null, $"Jar not found: {JarPathInfo.JarPath}");
                // string.Equals(string) is ordinal, so the match is exact and case-sensitive; if
                // names repeat, the first entry wins.
                var entry = archive.Entries
                    .Where(e => e.FileName.Equals(JarPathInfo.EntryPath))
                    .FirstOrDefault();
                // An archive opened only for this request is disposed before throwing, since no
                // response will take it over.
                if(entry == null) {
                    if(!Factory.Options.UseCache)
                        archive.Dispose();
                    throw new FileWebResponseException(null, $"Jar entry not found: {JarPathInfo.JarPath}, {JarPathInfo.EntryPath}.");
                }
                // An archive opened for this request alone is closed with the response.
                return new JarWebResponse(this.RequestUri, entry, Factory.Options.UseCache ? null : archive);
            }

            /// <summary>
            /// GetResponse runs before the promise is built, so its exceptions are thrown by this
            /// call rather than through the promise.
            /// </summary>
            public IPromise<IWebResponse> GetResponseDeferred() {
                return Promise<IWebResponse>.FromValue(this.GetResponse());
            }

            #region Implementation of IDisposable

            public void Dispose() { }

            #endregion
        }

        /// <summary>
        /// The response disposes OwnedArchive only when it was given one; for a cached archive it
        /// receives null.
        /// </summary>
        private class JarWebResponse : IWebResponse {
            private ZipEntry ZipEntry { get; set; }
            private ZipFile OwnedArchive { get; }

            public long ContentLength => ZipEntry.UncompressedSize;
            public string ContentType { get; private set; }
            public System.Net.WebHeaderCollection Headers { get; private set; }
            public Uri ResponseUri { get; private set; }

            public JarWebResponse(Uri responseUri, ZipEntry zipEntry, ZipFile ownedArchive) {
                Guard.Argument.IsNotNull(responseUri, nameof(responseUri));
                Guard.Argument.IsNotNull(zipEntry, nameof(zipEntry));

                this.ResponseUri = responseUri;
                this.ZipEntry = zipEntry;
                this.OwnedArchive = ownedArchive;
                // Path.GetExtension keeps the leading dot. For example, "docs/readme.txt" gives
                // ".txt" and the type "application/.txt", while a name with no extension gives
                // "application/binary".
                var extension = Path.GetExtension(this.ZipEntry.FileName);
                this.ContentType = String.IsNullOrEmpty(extension)
                    ? "application/binary"
                    : $"application/{extension}";
                this.Headers = new System.Net.WebHeaderCollection();
            }

            /// <summary>
            /// Each call opens a new reader over the entry.
            /// </summary>
            public Stream GetResponseStream() {
                return ZipEntry.OpenReader();
            }

            public IPromise<Stream> GetResponseStreamDeferred() {
                return Promise<Stream>.FromValue(GetResponseStream());
            }

            #region Implementation of IDisposable

            public void Dispose() {
                OwnedArchive?.Dispose();
            }

            #endregion
        }
    }

    public class JarWebRequestFactoryOptions : BaseWebRequestFactoryOptions {
        public JarWebRequestFactoryOptions() {
        }

        /// <summary>
        /// Off by default; when false, every response opens and closes its own copy of the archive.
        /// </summary>
        public bool UseCache { get; set; }
    }
}
