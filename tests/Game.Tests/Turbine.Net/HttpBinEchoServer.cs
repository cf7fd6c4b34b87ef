/*
 * Serves httpbin-like answers on a loopback port for web request tests. The constructor picks a
 * free port, starts the listener and launches Serve on the thread pool. Serve takes one request at
 * a time and passes it to Answer, which dispatches on the first path segment and builds bodies
 * with Echo, Redirect and Write. Serve closes every response, and it answers an exception from
 * Answer with status 500.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Game.Tests.Turbine.Net
{
    /// <summary>
    /// An httpbin-style echo service on 127.0.0.1 (a free port), answering the paths the functional
    /// tests use: /get, /post, /gzip, /deflate, /redirect/N, /status/N, /response-headers?K=V.
    /// </summary>
    public sealed class HttpBinEchoServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public Uri BaseUrl { get; }

        public HttpBinEchoServer()
        {
            // Binding to port 0 lets the OS pick a free port, which is released before the
            // listener binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(BaseUrl.ToString());
            listener.Start();
            // The serving loop runs on the thread pool and is not awaited. It stops when Dispose
            // stops the listener.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is stopped, and returning ends the
                // loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // An invalid status such as 0, which the StatusCode setter rejects, ends up here
                // and is answered as 500.
                try { Answer(context.Request, context.Response); }
                catch (Exception) { context.Response.StatusCode = 500; }
                finally { try { context.Response.Close(); } catch (Exception) { } }
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            // "/redirect/3" splits into ["redirect", "3"]. "/" gives [""], which falls through to
            // 404.
            string[] segments = request.Url.AbsolutePath.Trim('/').Split('/');
            // A missing or non-numeric second segment gives 0, so "/status/abc" sets status 0,
            // which Serve turns into 500.
            int number = segments.Length > 1 && int.TryParse(segments[1], out var n) ? n : 0;
            switch (segments[0])
            {
                case "get":
                    Write(response, Echo(request));
                    break;
                case "post":
                    var echo = Echo(request);
                    // The raw request body is read as UTF-8 and echoed under "data".
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        echo["data"] = reader.ReadToEnd();
                    Write(response, echo);
                    break;
                case "gzip":
                case "deflate":
                    bool gzip = segments[0] == "gzip";
                    var compressed = Echo(request);
                    compressed[gzip ? "gzipped" : "deflated"] = true;
                    var buffer = new MemoryStream();
                    // Like httpbin, "deflate" is the zlib format (RFC 1950: header, deflate data, checksum).
                    using (Stream compressor = gzip ? new GZipStream(buffer, CompressionLevel.Optimal) : new ZLibStream(buffer, CompressionLevel.Optimal))
                    {
                        var json = Encoding.UTF8.GetBytes(compressed.ToString());
                        // The compressor is disposed at the end of this block, which flushes its
                        // trailer, so buffer is complete before ToArray below.
                        compressor.Write(json, 0, json.Length);
                    }
                    // The header value is the segment itself, "gzip" or "deflate", so the client
                    // knows which decoder to use.
                    response.AddHeader("Content-Encoding", segments[0]);
                    Write(response, buffer.ToArray(), "application/json");
                    break;
                case "redirect":
                    // Counts down: "/redirect/3" goes to /redirect/2, then /redirect/1, then /get.
                    // A count of 0 or 1 goes straight to /get.
                    Redirect(response, number > 1 ? "/redirect/" + (number - 1) : "/get");
                    break;
                case "status":
                    // A 3xx status redirects to /redirect/1 with that code, so following it ends
                    // at /get. Any other status is sent with an empty body.
                    if (number >= 300 && number < 400)
                        Redirect(response, "/redirect/1", number);
                    else
                        response.StatusCode = number;
                    break;
                case "response-headers":
                    var headers = new JObject();
                    // Each query pair is set as a response header and also listed in the JSON
                    // body.
                    foreach (string key in request.QueryString.AllKeys)
                    {
                        response.AddHeader(key, request.QueryString[key]);
                        headers[key] = request.QueryString[key];
                    }
                    Write(response, headers);
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>
        /// What httpbin echoes: query args, request headers, origin and full URL.
        /// </summary>
        private static JObject Echo(HttpListenerRequest request)
        {
            var args = new JObject();
            // A query item without '=' has a null key in QueryString, so it is left out of args.
            foreach (string key in request.QueryString.AllKeys.Where(k => k != null))
                args[key] = request.QueryString[key];
            var headers = new JObject();
            foreach (string key in request.Headers.AllKeys)
                headers[key] = request.Headers[key];
            // httpbin sits on the default port, where the Host header is the bare host name; this
            // listener is on a free port, so the port the client adds to Host is left out.
            headers["Host"] = request.Url.Host;
            return new JObject
            {
                ["args"] = args,
                ["headers"] = headers,
                ["method"] = request.HttpMethod,
                ["origin"] = request.RemoteEndPoint.Address.ToString(),
                ["url"] = request.Url.ToString(),
            };
        }

        /// <summary>
        /// Without an explicit status this sends 302 Found. The body is left empty.
        /// </summary>
        private static void Redirect(HttpListenerResponse response, string location, int status = 302)
        {
            response.StatusCode = status;
            response.AddHeader("Location", location);
        }

        private static void Write(HttpListenerResponse response, JObject json)
        {
            Write(response, Encoding.UTF8.GetBytes(json.ToString()), "application/json");
        }

        private static void Write(HttpListenerResponse response, byte[] body, string contentType)
        {
            response.ContentType = contentType;
            // The length is set before writing, so the response has a Content-Length header
            // instead of chunked encoding.
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending GetContextAsync throw, which ends Serve.
            listener.Stop();
            listener.Close();
        }
    }
}
