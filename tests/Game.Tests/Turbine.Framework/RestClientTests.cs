/*
 * Tests the REST client against a real HttpListener on a free loopback port. A background thread
 * records each request and answers from a scripted queue. The client is built by the dependency
 * container with a service locator that maps "inventory" to the listener's "inv/" path. Each test
 * queues its answers, starts a request, pumps Unity player frames with Settle until the promise
 * settles, and then checks the promise and the recorded requests. Dispose closes the listener,
 * which ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Mgp;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using UnityEngine;
using Xunit;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;

namespace Game.Tests.Turbine.Framework
{
    /// <summary>
    /// Turbine.WebUtils: the REST client against a listener on 127.0.0.1. It reaches a service by the
    /// name the service locator knows, retries server errors (5xx) by its retry policy, waiting between
    /// attempts on the Unity frame loop, and fails at once on other errors with the problem the server
    /// sent. The retry wait runs on the stand-in's frame loop, so these share the Unity player collection.
    /// </summary>
    [Collection("Unity player")]
    public class RestClientTests : IDisposable
    {
        /// <summary>
        /// JsonProperty sets the lowercase keys the client writes and reads on the wire.
        /// </summary>
        public class Item
        {
            [JsonProperty("id")] public int Id;
            [JsonProperty("name")] public string Name;
        }

        /// <summary>
        /// Holds the request fields that the assertions check, copied before the response is sent.
        /// </summary>
        private class Received
        {
            public string Method, Path, Query, Authorization, Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<Received> received = new List<Received>();
        /// <summary>
        /// Scripted status and body pairs, taken in order. Serve keeps the last one and repeats it
        /// for every later request.
        /// </summary>
        private readonly Queue<(int status, string body)> answers = new Queue<(int, string)>();
        private readonly IRestClient restClient;
        /// <summary>
        /// A field initializer runs before the constructor body, so this records whether a host
        /// existed before the Initialize call there. Dispose shuts the host down only when this
        /// instance started it.
        /// </summary>
        private readonly bool ownsHost = !MonoBehaviourHost.IsInitialized;
        /// <summary>
        /// Marked volatile because a test sets it while the serving thread reads it for each
        /// response.
        /// </summary>
        private volatile bool chunked;

        public RestClientTests()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped at once so
            // that the listener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var baseUri = new Uri($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add(baseUri.ToString());
            listener.Start();
            // A background thread does not keep the test process alive if the listener is never
            // closed.
            new Thread(Serve) { IsBackground = true }.Start();

            // Registered as the game registers its remote services; RestClient is internal to the game
            // assembly, so the container builds it from its type.
            var restClientType = typeof(IRestClient).Assembly.GetType("Turbine.WebUtils.RestClient", true);
            var services = ServiceProvider.Build(s =>
            {
                s.AddNullLogManager();
                s.AddWebRequestFactory();
                s.AddSingleton<JsonSerializer>(JsonSerializer.CreateDefault());
                // The located base ends in "inv/", and the requests are expected under /inv/, as
                // in /inv/items/7.
                s.AddSingleton<IMgpServiceLocator>(new MgpServiceLocator(new Dictionary<string, Uri> { { "inventory", new Uri(baseUri, "inv/") } }));
                s.AddSingleton(new RestClientOptions());
                s.AddSingleton(typeof(IRestClient), restClientType);
            });
            restClient = services.GetRequiredService<IRestClient>();

            MonoBehaviourHost.Initialize();
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw in Serve, which then returns and ends
            // the thread.
            listener.Close();
            if (ownsHost)
            {
                MonoBehaviourHost.Shutdown();
                UnityPlayerLoop.RunFrame();
            }
        }

        private void Serve()
        {
            // Each loop handles exactly one request and closes its response before waiting for the
            // next.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                var request = new Received
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    Authorization = context.Request.Headers["Authorization"],
                    Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                };
                (int status, string body) answer;
                lock (received)
                {
                    received.Add(request);
                    // Trace for 503, 502, 200: the first two requests dequeue 503 and 502, the
                    // third peeks 200, and any later request gets 200 again. The lock is shared
                    // with Answer and Requests.
                    answer = answers.Count > 1 ? answers.Dequeue() : answers.Peek();
                }
                context.Response.StatusCode = answer.status;
                var bytes = Encoding.UTF8.GetBytes(answer.body ?? "");
                context.Response.ContentType = "application/json";
                // A chunked response carries no Content-Length, so the client has to read to the
                // end of the stream to get the body.
                if (chunked)
                    context.Response.SendChunked = true;
                else
                    context.Response.ContentLength64 = bytes.Length;
                // A null scripted body becomes an empty body with the status still set.
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private void Answer(params (int status, string body)[] scripted)
        {
            lock (received)
                foreach (var answer in scripted)
                    answers.Enqueue(answer);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the assertions never read the list while Serve
        /// is adding to it.
        /// </summary>
        private Received[] Requests
        {
            get { lock (received) return received.ToArray(); }
        }

        /// <summary>
        /// Runs frames of the stand-in's player loop until the promise settles (at most 10 s).
        /// </summary>
        private static void Settle(IPromiseBase promise)
        {
            var clock = Stopwatch.StartNew();
            while (promise.IsPending && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                // The retry wait runs on the player loop, so a retried request only moves forward
                // while this thread runs frames. The short sleep gives the listener thread time
                // between frames.
                UnityPlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
            Assert.False(promise.IsPending, "The request did not finish in 10 s.");
        }

        private static IRetryPolicy QuickRetries(int maxRetries)
        {
            // The small base and cap keep the waits between attempts short, so the retry tests
            // finish quickly.
            return new ExponentialBackoffRetryPolicy { MaxRetries = maxRetries, BaseRetryTime = 0.01, MaxDelay = 0.05 };
        }

        [Fact]
        public void Put_RetriedAfterServerErrors_ResendsItsBodyAndReadsTheAnswer()
        {
            // A 503 with a problem body, a 502 with no body, then success. With two retries the
            // third attempt gets the 200.
            Answer((503, "{\"errorCode\":\"ERROR_BUSY\",\"httpStatus\":503}"), (502, null), (200, "{\"id\":7,\"name\":\"sword\"}"));
            // The space in the value is sent percent-encoded as %20.
            var query = new QueryParameterCollection { { "slot", "main hand" } };

            // The token string is sent unchanged as the Authorization header. One attempt plus two
            // retries makes the three requests counted below.
            var promise = restClient.PutDeferred<Item>("inventory", "items/7", new Item { Id = 7, Name = "sword" }, query,
                "header.claims.signature", QuickRetries(2));
            Settle(promise);

            // If the promise failed, the message shows its exception.
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            Assert.Equal(7, promise.Result.Id);
            Assert.Equal("sword", promise.Result.Name);
            var requests = Requests;
            Assert.Equal(3, requests.Length);
            Assert.All(requests, request =>
            {
                Assert.Equal("PUT", request.Method);
                Assert.Equal("/inv/items/7", request.Path);
                Assert.Equal("?slot=main%20hand", request.Query);
                Assert.Equal("header.claims.signature", request.Authorization);
                // The body is serialized again for each attempt, not only for the first.
                Assert.Equal("sword", (string)JObject.Parse(request.Body)["name"]);
            });
        }

        [Fact]
        public void AnAnswerOfUnknownLength_IsRead()
        {
            // Set before the request starts, so that Serve sends this answer chunked.
            chunked = true;
            Answer((200, "{\"id\":7,\"name\":\"sword\"}"));

            var promise = restClient.GetDeferred<Item>("inventory", "items/7");
            Settle(promise);

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            Assert.Equal("sword", promise.Result?.Name);
        }

        [Fact]
        public void ServerErrorsBeyondTheRetries_FailWithTheProblemTheServerSent()
        {
            // This single answer repeats for every request, so each retry gets 503 again.
            Answer((503, "{\"errorCode\":\"ERROR_BUSY\",\"httpStatus\":503,\"title\":\"busy\"}"));

            // Three attempts fail, and the promise carries the problem parsed from the last 503
            // body, with its error code and status.
            var promise = restClient.GetDeferred<Item>("inventory", "items/7", retryPolicyOverride: QuickRetries(2));
            Settle(promise);

            var problem = Assert.IsType<HttpProblemException>(promise.Exception).HttpProblem;
            Assert.Equal("ERROR_BUSY", problem.ErrorCode);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, problem.StatusCode);
            Assert.Equal(3, Requests.Length);
        }

        [Fact]
        public void ClientErrors_AreNotRetried()
        {
            // A 4xx answer fails the request after its first attempt, so exactly one request is
            // recorded.
            Answer((404, "{\"errorCode\":\"ERROR_NO_ITEM\",\"httpStatus\":404}"));

            // The anonymous object is serialized as the DELETE body. No token is given, so no
            // Authorization header is sent.
            var promise = restClient.DeleteDeferred("inventory", "items/9", new { reason = "sold" });
            Settle(promise);

            Assert.Equal("ERROR_NO_ITEM", Assert.IsType<HttpProblemException>(promise.Exception).HttpProblem.ErrorCode);
            var request = Assert.Single(Requests);
            Assert.Equal("DELETE", request.Method);
            Assert.Equal("sold", (string)JObject.Parse(request.Body)["reason"]);
            Assert.Null(request.Authorization);
        }
    }
}
