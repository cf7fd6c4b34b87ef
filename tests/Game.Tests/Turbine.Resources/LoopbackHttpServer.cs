/*
 * Serves byte arrays registered in Files over HTTP on a loopback port picked at construction, and
 * records each request path in arrival order so a test can check what a client fetched. The
 * constructor finds a free port, starts the HttpListener on that prefix and runs Serve on the
 * thread pool. Serve handles one request at a time and returns once GetContextAsync throws, as it
 * does after the listener is stopped or closed. Files and Requests are concurrent collections
 * because tests read and fill them while the loop runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Tests.Turbine.Resources
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 (a free port) that serves fixed files by path and counts the
    /// requests it saw. Stopped on Dispose.
    /// </summary>
    internal sealed class LoopbackHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Task loop;

        public LoopbackHttpServer()
        {
            // Port 0 lets the operating system choose a free port. Its number is read from
            // LocalEndpoint, and the probe socket is released so HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add(BaseUri.ToString());
            listener.Start();
            loop = Task.Run(Serve);
        }

        public Uri BaseUri { get; }

        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>(StringComparer.Ordinal);

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // AbsolutePath leaves out the query string, so Files keys are bare paths compared
                // ordinally (case-sensitive). The path is queued before the lookup, so requests
                // that get a 404 are counted too.
                var path = context.Request.Url.AbsolutePath;
                Requests.Enqueue(path);
                byte[] body;
                if (Files.TryGetValue(path, out body))
                {
                    context.Response.StatusCode = 200;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Close ends the response, which sends it to the client. A 404 goes out with an
                // empty body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
            // The wait is capped at five seconds. If the loop has not ended by then, Dispose
            // returns anyway.
            loop.Wait(TimeSpan.FromSeconds(5));
        }
    }
}
