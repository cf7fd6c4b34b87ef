/*
 * Serves a local file as an IWebResponse. The file length is read once, at construction, as
 * ContentLength, and every stream request opens a new read stream on the file. The deferred form
 * opens the file at once and wraps the stream in an already-resolved promise.
 */
using System;
using System.IO;
using System.Net;
using Turbine.Threading.Deferrable;

namespace Turbine.Net {
    public class DirectFileWebResponse : IWebResponse {
        private FileInfo fileInfo;

        public DirectFileWebResponse(string path, Uri uri, string contentType, WebHeaderCollection headers) {
            // Reading FileInfo.Length throws FileNotFoundException when the path does not exist,
            // so construction fails for a missing file.
            fileInfo = new FileInfo(path);
            ContentLength = fileInfo.Length;
            ResponseUri = uri;
            ContentType = contentType;
            Headers = headers;
        }

        public Stream GetResponseStream() {
            return fileInfo.OpenRead();
        }

        public IPromise<Stream> GetResponseStreamDeferred() {
            return Promise.FromValue<Stream>(fileInfo.OpenRead());
        }

        #region Implementation of IDisposable

        public void Dispose() {
        }

        #endregion

        public long ContentLength { get; private set; }
        public string ContentType { get; private set; }
        public WebHeaderCollection Headers { get; private set; }
        public Uri ResponseUri { get; private set; }
    }
}
