/*
 * Test doubles for MGP client tests. MgpTestServer binds an HttpListener to a loopback port. A
 * background thread records each incoming request in Requests and then replies with whatever the
 * caller's handler returns. AnonymousLogin can serve as that handler for a two-step login: a
 * challenge post receives an RSA-encrypted nonce, and a session post that returns the nonce in
 * base64 receives a JWT. InMemoryRsaKeyProvider supplies the client's keys from memory, and
 * MgpTestServices registers the services, so Create has to come before Build, which points the
 * service locator at endpoints taken from an environment dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Mgp;
using Turbine.Security.Cryptography;

namespace Game.Tests.Turbine.Mgp
{
    /// <summary>
    /// A request the test server received.
    /// </summary>
    public sealed class ReceivedRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// A copy of the request headers taken while the context is open, so tests can still read
        /// them after the response has been closed.
        /// </summary>
        public WebHeaderCollection Headers { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Parsed anew on every read. An empty body yields null, and a body that is not a JSON
        /// object makes JObject.Parse throw.
        /// </summary>
        public JObject Json => string.IsNullOrEmpty(Body) ? null : JObject.Parse(Body);
    }

    /// <summary>
    /// An HTTP listener on 127.0.0.1 (free port) answering each request with the handler's status and JSON.
    /// </summary>
    public sealed class MgpTestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Runs on the serving thread for every request. Its status becomes the response code, and
        /// its JSON becomes the body, with null sent as an empty body.
        /// </summary>
        private readonly Func<ReceivedRequest, (int Status, string Json)> handler;
        private readonly Thread loop;

        /// <summary>
        /// The listener is started before the thread, so Serve's IsListening check passes on its
        /// first pass and requests are accepted as soon as the constructor returns.
        /// </summary>
        public MgpTestServer(Func<ReceivedRequest, (int Status, string Json)> handler)
        {
            this.handler = handler;
            this.Port = FreePort();
            this.BaseUri = new Uri($"http://127.0.0.1:{this.Port}/");
            this.listener.Prefixes.Add(this.BaseUri.ToString());
            this.listener.Start();
            // A background thread, so a server that was never disposed does not keep the test
            // process alive.
            this.loop = new Thread(this.Serve) { IsBackground = true };
            this.loop.Start();
        }

        public int Port { get; }

        public Uri BaseUri { get; }

        public ConcurrentQueue<ReceivedRequest> Requests { get; } = new ConcurrentQueue<ReceivedRequest>();

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port. The port is read back and
        /// then released so the caller can bind it.
        /// </summary>
        public static int FreePort()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        private void Serve()
        {
            // The loop ends once Dispose stops the listener.
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws after the listener is stopped or closed, and returning
                    // here ends the thread without an error.
                    return;
                }

                var request = new ReceivedRequest
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    Headers = new WebHeaderCollection { context.Request.Headers },
                };
                // The whole body is read before the handler runs, so Body and Json are complete
                // when the request is queued and handled.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.Body = reader.ReadToEnd();
                }
                // Queued before the handler runs, so a test that sees the response will already
                // find its request recorded.
                this.Requests.Enqueue(request);

                (int status, string json) = this.handler(request);
                byte[] bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                // The length is set before writing, so the response is sent with a Content-Length
                // header.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it to the client and frees the context.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Stopping the listener makes the pending GetContext throw, which ends Serve. The thread
        /// is not joined.
        /// </summary>
        public void Dispose()
        {
            this.listener.Stop();
            this.listener.Close();
        }

        /// <summary>
        /// A JWT as the authentication service issues it (the signature is not checked by the client).
        /// </summary>
        public static string CreateJwt(Guid playerId, string app, DateTime issuedAt, TimeSpan lifetime)
        {
            // Counts seconds since the Unix epoch. The subtraction ignores DateTimeKind, so
            // issuedAt is treated as UTC. For 1970-01-01 00:01:40 and a one-hour lifetime, iat is
            // 100 and exp is 3700.
            long iat = (long)(issuedAt - new DateTime(1970, 1, 1)).TotalSeconds;
            long exp = iat + (long)lifetime.TotalSeconds;
            var claims = new JObject { ["sub"] = playerId.ToString(), ["iat"] = iat, ["exp"] = exp, ["app"] = app };
            // Joins the base64url header and claims with a fixed third segment, giving the three
            // dot-separated parts of a JWT.
            return Base64Url("{\"alg\":\"RS256\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToString()) + ".c2lnbmF0dXJl";
        }

        private static string Base64Url(string text)
        {
            // Base64url as JWTs use it: the '=' padding is dropped, and '+' and '/' become '-' and
            // '_'. For example, "ab+/==" becomes "ab-_".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Answers the login challenge: encrypts a nonce with the posted public key, and hands out the token once the
        /// decrypted nonce comes back.
        /// </summary>
        public sealed class AnonymousLogin
        {
            /// <summary>
            /// Nonces keyed by challenge id. Each is removed on the first session attempt that
            /// names it, so an id can be answered at most once, whether the answer is right or
            /// wrong.
            /// </summary>
            private readonly ConcurrentDictionary<string, byte[]> nonces = new ConcurrentDictionary<string, byte[]>();

            public Guid PlayerId { get; } = Guid.NewGuid();

            /// <summary>
            /// Set by each successful session request, so a test can compare it with the token the
            /// client ends up holding.
            /// </summary>
            public string Token { get; set; }

            /// <summary>
            /// Returns null for any path it does not serve, so a test's own handler can fall
            /// through to its other answers.
            /// </summary>
            public (int Status, string Json)? Handle(ReceivedRequest request)
            {
                if (request.Path.EndsWith("/v1/session/challenge"))
                {
                    using (RSA rsa = RSA.Create())
                    {
                        // public_key is read as base64 DER SubjectPublicKeyInfo, the form
                        // InMemoryRsaKeyProvider's ExportPem produces.
                        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String((string)request.Json["public_key"]), out _);
                        byte[] nonce = RandomNumberGenerator.GetBytes(32);
                        string id = Guid.NewGuid().ToString();
                        this.nonces[id] = nonce;
                        // The nonce is encrypted with PKCS#1 v1.5 padding, so the client must
                        // decrypt it with the same padding, as InMemoryRsaKeyProvider's keys do.
                        var challenge = new JObject { ["challenge_id"] = id, ["challenge"] = Convert.ToBase64String(rsa.Encrypt(nonce, RSAEncryptionPadding.Pkcs1)) };
                        return (200, challenge.ToString());
                    }
                }

                if (request.Path.EndsWith("/v1/session"))
                {
                    JObject json = request.Json;
                    // Fails if the id is unknown or already used, or if the response is not the
                    // base64 of the nonce. TryRemove runs first, so a wrong answer still uses up
                    // the challenge.
                    if (!this.nonces.TryRemove((string)json["challenge_id"], out byte[] nonce) || (string)json["response"] != Convert.ToBase64String(nonce))
                    {
                        return (401, "{\"title\":\"Unauthorized\",\"detail\":\"Challenge failed.\",\"errorCode\":\"ERROR_CHALLENGE\",\"httpStatus\":401}");
                    }

                    // Each login gets a fresh one-hour token for the same PlayerId, so repeated
                    // logins identify one player.
                    this.Token = CreateJwt(this.PlayerId, "game=test,sdv=12.3.4", DateTime.UtcNow, TimeSpan.FromHours(1));
                    return (200, new JObject { ["token"] = this.Token, ["instantiated"] = false }.ToString());
                }

                return null;
            }
        }
    }

    /// <summary>
    /// In-memory RSA keys by name: the 005 RsaKeyProvider keeps keys in CSP containers, which exist only on Windows.
    /// </summary>
    public sealed class InMemoryRsaKeyProvider : IRsaKeyProvider
    {
        /// <summary>
        /// One key per name, shared by every GetKey call for that name until DeleteKey removes it.
        /// </summary>
        private readonly ConcurrentDictionary<string, IRsaKey> keys = new ConcurrentDictionary<string, IRsaKey>();

        /// <summary>
        /// Records every requested name, repeats included. It is written under a lock because List
        /// is not thread-safe.
        /// </summary>
        public List<string> RequestedNames { get; } = new List<string>();

        public IRsaKey GetKey(RsaKeyParameters keyParameters)
        {
            lock (this.RequestedNames)
            {
                this.RequestedNames.Add(keyParameters.KeyName);
            }
            // The first request for a name creates a key of the requested size. Later requests
            // return the same key, whatever size they ask for.
            return this.keys.GetOrAdd(keyParameters.KeyName, name => new Key(RSA.Create(keyParameters.KeySize)));
        }

        /// <summary>
        /// After removal, the next GetKey for this name creates a new key.
        /// </summary>
        public void DeleteKey(string keyName)
        {
            this.keys.TryRemove(keyName, out _);
        }

        private sealed class Key : IRsaKey
        {
            private readonly RSA rsa;

            public Key(RSA rsa)
            {
                this.rsa = rsa;
            }

            public byte[] Encrypt(byte[] data) => this.rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);

            public byte[] Decrypt(byte[] data) => this.rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);

            /// <summary>
            /// Returns the public key as base64 DER SubjectPublicKeyInfo, the encoding
            /// AnonymousLogin decodes from public_key.
            /// </summary>
            public string ExportPem(bool includePrivateKey) => Convert.ToBase64String(this.rsa.ExportSubjectPublicKeyInfo());
        }
    }

    /// <summary>
    /// The MGP services wired as the game wires them, with the locator filled from an environment the way the
    /// game's RemoteInterfaceService fills it from its reservations.
    /// </summary>
    public static class MgpTestServices
    {
        /// <summary>
        /// The key name the account service asks the provider for, which tests can look for in
        /// RequestedNames.
        /// </summary>
        public const string KeyName = "TestAccountKey";

        public static IServiceCollection Create(InMemoryRsaKeyProvider keyProvider)
        {
            IServiceCollection services = new BasicServiceCollection();
            services.AddNullLogManager();
            services.AddWebRequestFactory();
            services.AddSystemDateTimeProvider();
            services.AddSingleton<IRsaKeyProvider>(keyProvider);
            // Reserves the Authentication service under the environment key "auth", which Build
            // looks up to set that service's address.
            services.AddMgpServiceLocatorReservation(MgpServices.Authentication, "auth");
            services.AddMgpServiceLocator();
            services.AddMgpAccountService(options =>
            {
                options.KeyName = KeyName;
                options.Game = "test";
                options.RetryAttempts = 0;
            });
            services.AddAnonymousAccountProvider();
            return services;
        }

        /// <summary>
        /// Only reservations whose environment key is present get an address; the rest stay unset
        /// in the locator.
        /// </summary>
        public static IServiceProvider Build(IServiceCollection services, IDictionary<string, string> environment)
        {
            IServiceProvider serviceProvider = new BasicServiceProvider(services);
            var locator = serviceProvider.GetRequiredService<IMgpServiceLocator>();
            foreach (MgpServiceLocatorReservation reservation in serviceProvider.GetRequiredService<IEnumerable<MgpServiceLocatorReservation>>())
            {
                if (environment.TryGetValue(reservation.EnvironmentKey, out string endpoint))
                {
                    locator[reservation.ServiceName] = new Uri(endpoint.EndsWith("/") ? endpoint : endpoint + "/");
                }
            }
            return serviceProvider;
        }
    }
}
