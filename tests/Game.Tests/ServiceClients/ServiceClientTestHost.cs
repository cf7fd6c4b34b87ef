using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using WebSocketSharp.Server;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.WebUtils;

namespace Game.Tests.ServiceClients
{
    /// <summary>
    /// A feed server on 127.0.0.1: one player's socket path, remembering what it was opened
    /// with and pushing messages to it.
    /// </summary>
    public sealed class LocalFeedServer : IDisposable
    {
        /// <summary>
        /// WebSocketSharp builds one behavior per connection through the factory registered in the
        /// constructor, and each behavior writes back to the shared server, so OpenedWith holds the
        /// URI of the latest connection.
        /// </summary>
        class PlayerFeed : WebSocketBehavior
        {
            readonly LocalFeedServer server;
            public PlayerFeed(LocalFeedServer server) { this.server = server; }
            protected override void OnOpen()
            {
                // The URI is stored before the event is set, so a test that returns from
                // WaitOpened can already read it.
                server.OpenedWith = Context.RequestUri;
                server.opened.Set();
            }
        }

        readonly WebSocketServer webSocketServer;
        readonly string path;
        /// <summary>
        /// Once set it is never reset, so after the first connection WaitOpened returns true at
        /// once.
        /// </summary>
        readonly ManualResetEventSlim opened = new ManualResetEventSlim();

        public Uri BaseUri { get; }
        public Uri OpenedWith { get; private set; }

        public LocalFeedServer(Guid playerId)
        {
            int port = LocalHttpServer.FreePort();
            BaseUri = new Uri($"ws://127.0.0.1:{port}/");
            // A client must connect to exactly this path, with the player id in the default
            // hyphenated Guid form.
            path = "/v1/player/" + playerId;
            webSocketServer = new WebSocketServer(IPAddress.Loopback, port);
            webSocketServer.AddWebSocketService<PlayerFeed>(path, () => new PlayerFeed(this));
            webSocketServer.Start();
        }

        /// <summary>
        /// Returns false if no client connected within ten seconds, so a test can assert on it
        /// instead of hanging.
        /// </summary>
        public bool WaitOpened() => opened.Wait(TimeSpan.FromSeconds(10));

        /// <summary>
        /// Sends the message as compact JSON text to every session connected on the player path.
        /// </summary>
        public void Push(JObject message) => webSocketServer.WebSocketServices[path].Sessions.Broadcast(message.ToString(Formatting.None));

        public void Dispose() => webSocketServer.Stop();
    }

    /// <summary>
    /// One HTTP request as the local listener received it.
    /// </summary>
    public class ReceivedRequest
    {
        public string Method;
        public string Path;
        /// <summary>
        /// Uri.Query keeps the leading '?', or is empty when the URL has no query.
        /// </summary>
        public string Query;
        /// <summary>
        /// Null when the request carried no Authorization header.
        /// </summary>
        public string Authorization;
        public string ContentType;
        public string Body;
    }

    /// <summary>
    /// An HTTP listener on 127.0.0.1 (free port) standing for the game's REST services. The handler
    /// answers each request with a status code and a JSON body (null = no body).
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;
        /// <summary>
        /// Guards the request list, which the serve thread appends to while test threads read it.
        /// </summary>
        readonly object sync = new object();
        readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();

        /// <summary>
        /// Read on the serve thread for each request, so a test can replace it between requests; by
        /// default every request gets 404 with no body.
        /// </summary>
        public Func<ReceivedRequest, (int status, string body)> Handler = r => (404, null);

        public Uri BaseUri { get; }

        public LocalHttpServer()
        {
            int port = FreePort();
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            // The prefix ends in '/', which HttpListener requires.
            listener.Prefixes.Add(BaseUri.ToString());
            listener.Start();
            // A background thread, so a server that is never disposed does not keep the test
            // process running.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port; the probe is stopped again so the
        /// caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public IReadOnlyList<ReceivedRequest> Requests
        {
            // Returns a copy, so the caller can enumerate it while the serve thread keeps adding.
            get { lock (sync) { return requests.ToArray(); } }
        }

        /// <summary>
        /// Handles one request at a time. Each request is recorded before the handler runs, so a
        /// handler already sees its own request in Requests.
        /// </summary>
        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request arrives; closing the listener in Dispose makes
                // it throw, and that ends the loop.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                var request = new ReceivedRequest
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    Authorization = context.Request.Headers["Authorization"],
                    ContentType = context.Request.ContentType,
                    Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                };
                lock (sync) { requests.Add(request); }

                var (status, body) = Handler(request);
                context.Response.StatusCode = status;
                // With a null body only the status code is sent, with no content type.
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    // The length is the UTF-8 byte count rather than the character count, so JSON
                    // with non-ASCII text is declared correctly.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener unblocks GetContext on the serve thread, which then returns.
            listener.Close();
        }
    }

    /// <summary>
    /// A signed-in account: always hands out the same session token.
    /// </summary>
    public class SignedInAccountService : IAccountService
    {
        /// <summary>
        /// Public so tests can compare the Authorization header or the player id with it.
        /// </summary>
        public readonly TestSessionToken Token = new TestSessionToken();

        public Guid? PlayerId => Token.PlayerId;

        /// <summary>
        /// The player id never changes, so handlers added here are simply dropped.
        /// </summary>
        public event EventHandler<EventArgs> PlayerIdChanged { add { } remove { } }

        /// <summary>
        /// An already-resolved promise, so token lookups never wait.
        /// </summary>
        public IPromise<ISessionToken> GetSessionTokenDeferred() => Promise<ISessionToken>.FromValue(Token);

        /// <summary>
        /// The remaining account operations throw, so a client that reaches one of them fails the
        /// test.
        /// </summary>
        public IPromise InstantiatePlayerDeferred() => throw new NotSupportedException();
        public IPromise<IList<AccountInfo>> GetAssociatedAccountsDeferred() => throw new NotSupportedException();
        public IPromise AssociateAccountDeferred(AccountAccessInfo options) => throw new NotSupportedException();
        public IPromise<Guid?> GetPlayerId(AccountAccessInfo accountAccessInfo) => throw new NotSupportedException();
        public IPromise<IDictionary<Guid, AccountMetadata>> FindAssociatedPlayers(FindAssociatedPlayersRequest request) => throw new NotSupportedException();
        public IPromise SwitchAccountDeferred(AccountAccessInfo options) => throw new NotSupportedException();
    }

    /// <summary>
    /// Each instance gets a fresh random player id and a fixed three-part raw token, and it never
    /// expires.
    /// </summary>
    public class TestSessionToken : ISessionToken
    {
        public string RawToken { get; } = "header.claims.signature";
        public Guid PlayerId { get; } = Guid.NewGuid();
        public bool IsInstantiated => true;
        public string StaticDataVersion => "1";
        public DateTime? ExpirationTime => null;
        public DateTime? IssuedAtTime => null;
        public TimeSpan? ServerTimeOffset => null;
        public TimeSpan? Ping => null;
        public DateTime CreatedAt { get; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Runs queued work at once on the calling thread (no Unity frame loop in the tests).
    /// </summary>
    public class ImmediateUnityTaskScheduler : IUnityTaskScheduler
    {
        public bool IsUnityThread => true;
        public event EventHandler<EventArgs> Update { add { } remove { } }
        public event EventHandler<EventArgs> Paused { add { } remove { } }
        public event EventHandler<EventArgs> Unpaused { add { } remove { } }
        public event EventHandler<EventArgs> Exiting { add { } remove { } }
        public UnityCoroutine StartCoroutine(Func<System.Collections.IEnumerator> generator) => throw new NotSupportedException();
        /// <summary>
        /// Runs the action before returning, so queued work finishes before the caller goes on.
        /// </summary>
        public void QueueTask(Action action) => action();
    }

    /// <summary>
    /// The services the service clients are built from, registered as the game registers them:
    /// log manager, web request factory, JSON serializer, service locator, account service,
    /// REST client, websocket factory.
    /// </summary>
    public static class ServiceClientWiring
    {
        // RestClient is internal to the game assembly; the container builds it from its type.
        static readonly Type RestClientType = typeof(IRestClient).Assembly.GetType("Turbine.WebUtils.RestClient", true);

        /// <summary>
        /// The caller's hook runs after every default registration, so a test can add services to
        /// the same container.
        /// </summary>
        public static IServiceProvider Build(IAccountService account, IDictionary<string, Uri> endpoints, Action<IServiceCollection> more = null)
        {
            return ServiceProvider.Build(services =>
            {
                services.AddNullLogManager();
                services.AddWebRequestFactory();
                services.AddSingleton<JsonSerializer>(JsonSerializer.CreateDefault());
                services.AddSingleton<IMgpServiceLocator>(new MgpServiceLocator(endpoints));
                services.AddSingleton<IAccountService>(account);
                // With no retries a failing status reaches the test at once instead of being
                // repeated against the local server.
                services.Configure<RestClientOptions>(options => options.DefaultRetryPolicy = new NoRetryPolicy());
                // Registered by type because the class is internal; the container builds it from
                // its constructor dependencies.
                services.AddSingleton(typeof(IRestClient), RestClientType);
                services.AddWebSocketSharpFactory();
                more?.Invoke(services);
            });
        }

        /// <summary>
        /// Throws when the service is not registered, rather than returning null.
        /// </summary>
        public static T Get<T>(this IServiceProvider provider) => ServiceProviderExtensions.GetRequiredService<T>(provider);

        /// <summary>
        /// Waits (bounded) for a promise and returns it.
        /// </summary>
        public static IPromise<T> Settle<T>(this IPromise<T> promise)
        {
            // The result of Wait is ignored: the promise is returned settled or not, so callers
            // check its state themselves.
            promise.Wait(TimeSpan.FromSeconds(10));
            return promise;
        }

        public static IPromise Settle(this IPromise promise)
        {
            promise.Wait(TimeSpan.FromSeconds(10));
            return promise;
        }
    }
}
