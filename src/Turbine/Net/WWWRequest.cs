using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Turbine.Threading.Tasks;
using UnityEngine;
using System.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Logging;

namespace Turbine.Net
{
    /// <summary>
    /// Provides a WebRequest implementation that uses UnityEngine.WWW.
    /// </summary>
    public class WWWRequest
        : IWebRequest
        , IDisposable
    {
        /// <summary>
        /// Buffers the POST body written by callers; while it exists, the property setters refuse
        /// changes.
        /// </summary>
        MemoryStream requestStream;
        string accept;
        string contentType;
        /// <summary>
        /// -1 means no explicit length; CreateWww then derives the length from the body, if there
        /// is one.
        /// </summary>
        long contentLength = -1;
        WebHeaderCollection headers;
        string method = "GET";
        /// <summary>
        /// Only the deferred path reads this, through DeferredSignal; the blocking GetResponse
        /// waits without any limit.
        /// </summary>
        TimeSpan timeout = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Set when a WWW is created and cleared only by ResponseDisposed, so a non-null value
        /// marks a request in flight and blocks re-issuing.
        /// </summary>
        WWW activeWww;

        public WWWRequest(Uri requestUri)
        {
            Guard.Argument.IsNotNull(requestUri, "requestUri");

            this.RequestUri = requestUri;
            this.Headers = new WebHeaderCollection();
        }

        public string Accept
        {
            get { return this.accept; }
            set
            {
                Guard.State.IsNull(this.requestStream, "Accept cannot be changed after the request stream has been opened.");
                Guard.State.IsNull(this.activeWww, "Accept cannot be modified while a request is open.");

                this.accept = value;
            }
        }

        public long ContentLength
        {
            get { return this.contentLength; }
            set
            {
                Guard.State.IsNull(this.requestStream, "ContentLength cannot be changed after the request stream has been opened.");
                Guard.State.IsNull(this.activeWww, "ContentLength cannot be modified while a request is open.");

                this.contentLength = value;
            }
        }

        public string ContentType
        {
            get { return this.contentType; }
            set
            {
                Guard.State.IsNull(this.requestStream, "ContentType cannot be changed after the request stream has been opened.");
                Guard.State.IsNull(this.activeWww, "ContentType cannot be modified while a request is open.");

                this.contentType = value;
            }
        }

        public WebHeaderCollection Headers
        {
            get { return this.headers; }
            set
            {
                Guard.State.IsNull(this.requestStream, "Headers cannot be changed after the request stream has been opened.");
                Guard.State.IsNull(this.activeWww, "Headers cannot be modified while a request is open.");

                this.headers = value;
            }
        }

        public string Method
        {
            get { return this.method; }
            set
            {
                Guard.State.IsNull(this.requestStream, "Method cannot be changed after the request stream has been opened.");
                Guard.State.IsNull(this.activeWww, "Method cannot be modified while a request is open.");
                Guard.Argument.IsNotNull(value, "value");
                // Any casing of GET or POST passes; every other verb is rejected.
                Guard.Argument.IsTrue(value.Equals("GET", StringComparison.OrdinalIgnoreCase) || value.Equals("POST", StringComparison.OrdinalIgnoreCase), "value", "Method must be either GET or POST.");

                this.method = value;
            }
        }

        public Uri RequestUri { get; }

        public TimeSpan Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        public Stream GetRequestStream()
        {
            Guard.State.IsNull(this.requestStream, "Request stream has already been opened.");

            // The body stream is created lazily and only once; on a GET request this throws
            // instead of opening a stream.
            if (this.Method.Equals("GET"))
            {
                throw new InvalidOperationException("Cannot send data when method is: GET");
            }

            this.requestStream = new MemoryStream();
            return this.requestStream;
        }

        /// <summary>
        /// Runs GetRequestStream synchronously and turns its result or exception into an
        /// already-resolved promise, so callers see failures through the promise rather than as a
        /// throw.
        /// </summary>
        public IPromise<Stream> GetRequestStreamDeferred()
        {
            var deferred = new Deferred<Stream>();
            try
            {
                var returnedStream = this.GetRequestStream();
                deferred.Succeed(returnedStream);
            }
            catch(Exception e)
            {
                deferred.Fail(e);
            }
            return deferred.Promise;
        }

        WWW CreateWww()
        {
            byte[] postData = null;
            // A POST without an opened stream gets an empty body rather than null.
            if (this.Method.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                postData = this.requestStream?.ToArray() ?? new byte[0];
            }

            // Every entry in Headers is copied first; the dedicated properties then replace their
            // lowercase entries.
            var unityHeaders = new Dictionary<string, string>();
            foreach(string key in this.Headers.AllKeys)
            {
                unityHeaders.Add(key, this.Headers[key]);
            }

            if (!string.IsNullOrEmpty(this.Accept))
            {
                unityHeaders.Remove("accept");
                unityHeaders.Add("accept", this.Accept);
            }

            if (!string.IsNullOrEmpty(this.ContentType))
            {
                unityHeaders.Remove("content-type");
                unityHeaders.Add("content-type", this.ContentType);
            }

            // An explicit ContentLength wins, otherwise the body length is used, and with no body
            // the header is dropped. For example, a POST with 12 bytes written and ContentLength
            // left at -1 sends content-length 12, while a GET left at -1 sends none.
            long contentLength = this.ContentLength != -1
                ? this.ContentLength
                : postData != null
                    ? postData.Length
                    : -1
                    ;

            // Removed unconditionally so the Add below cannot hit a duplicate key copied from
            // Headers, and so a copied value is not kept when the computed length is -1.
            unityHeaders.Remove("content-length");
            if (contentLength != -1)
            {
                unityHeaders.Add("content-length", contentLength.ToString());
            }

            return new WWW(this.RequestUri.AbsoluteUri, postData, unityHeaders);
        }

        /// <summary>
        /// Wraps the WWW error text in a WWWException and returns it as the inner exception of a
        /// WebResponseException that also carries the response.
        /// </summary>
        Exception CreateResponseException(WWW www, WWWResponse response)
        {
            var wwwException = new WWWException(www.error);
            return new WebResponseException(response, wwwException.Message, wwwException);
        }

        public IWebResponse GetResponse()
        {
            // The blocking path is refused on iOS players before any WWW is created.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                throw new NotSupportedException("GetResponse is not supported on Apple devices.");
            }

            Guard.State.IsNull(this.activeWww, "Cannot re-issue request while an existing request is open.");

            this.activeWww = this.CreateWww();

            // Blocks the calling thread and polls every 10 ms until the WWW finishes; Timeout is
            // not applied here.
            while (!this.activeWww.isDone)
            {
                System.Threading.Thread.Sleep(10);
            }

            // The response is built before the error check so the thrown exception can carry it.
            var response =  new WWWResponse(this, this.activeWww);
            if (!string.IsNullOrEmpty(this.activeWww.error))
            {
                throw this.CreateResponseException(this.activeWww, response);
            }

            return response;
        }

        public IPromise<IWebResponse> GetResponseDeferred()
        {
            Guard.State.IsNull(this.activeWww, "Cannot re-issue request while an existing request is open.");

            this.activeWww = this.CreateWww();
            var deferred = new Deferred<IWebResponse>();

            // A WWW that has already finished is resolved right away; otherwise a coroutine polls
            // it each frame until it finishes or Timeout elapses.
            if (!this.CompleteRequest(this.activeWww, deferred))
            {
                UnityTaskScheduler.StartCoroutine(new DeferredSignal(this, activeWww, this.Timeout, deferred).Wait());
            }
            return deferred.Promise;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Clears the body buffer and the active WWW, which unlocks the setters and allows another
        /// GetResponse or GetResponseDeferred on this instance.
        /// </summary>
        internal void ResponseDisposed()
        {
            this.requestStream.SafeDispose();
            this.requestStream = null;
            this.activeWww = null;
        }

        /// <summary>
        /// Returns false while the WWW is still running and leaves the deferred untouched; once the
        /// WWW is done it succeeds or fails the deferred and returns true.
        /// </summary>
        bool CompleteRequest(WWW www, IDeferred<IWebResponse> deferred)
        {
            if (!www.isDone) return false;

            var response = new WWWResponse(this, www);
            if (string.IsNullOrEmpty(www.error))
            {
                deferred.Succeed(response);
            }
            else
            {
                // On an error, the request state is released before the deferred fails, so the
                // caller can send again; on success, the state stays until ResponseDisposed is
                // called.
                this.ResponseDisposed();

                deferred.Fail(this.CreateResponseException(www, response));
            }

            return true;
        }

        /// <summary>
        /// Waits on a WWW request to finish..
        /// </summary>
        class DeferredSignal
            : CoroutineSignal<IWebResponse>
        {
            public WWWRequest Request { get; }
            public WWW WWW { get; }
            public TimeSpan Timeout { get; }

            // Initial Construction
            // ========================================================================
            public DeferredSignal(WWWRequest request, WWW www, TimeSpan timeout, IDeferred<IWebResponse> deferred)
                : base(deferred)
            {
                Guard.Argument.IsNotNull(request, "request");
                Guard.Argument.IsNotNull(www, "www");

                this.Request = request;
                this.WWW = www;
                this.Timeout = timeout;
            }

            public override IEnumerable Wait()
            {
                // A zero or negative Timeout disables the deadline, so the loop just yields each
                // frame until the WWW is done.
                var totalTimeoutSeconds = this.Timeout.TotalSeconds;
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                while (!this.WWW.isDone)
                {
                    if (totalTimeoutSeconds <= 0)
                    {
                        yield return null;
                    }
                    else
                    {
                        // After the deadline the deferred fails with a TimeoutException naming the
                        // URL and the loop exits; CompleteRequest below then does nothing while
                        // the WWW is still unfinished.
                        if (stopWatch.Elapsed.TotalSeconds > totalTimeoutSeconds)
                        {
                            var message = string.Format("Failed to fetch \"{0}\" in the allowed time.", this.WWW.url);
                            this.Deferred.Fail(new TimeoutException(message));
                            break;
                        }
                        yield return null;
                    }
                }
                // Reached both when the WWW finishes in time and after a timeout break.
                this.Request.CompleteRequest(this.WWW, this.Deferred);
            }
        }
    }
}
