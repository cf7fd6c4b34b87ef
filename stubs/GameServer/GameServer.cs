// Stands in for the game's servers: one HTTP listener on 127.0.0.1 that serves the bootstrap files (buildmap,
// environment, asset and static data databases), the authentication service, the feed websocket and the REST
// services the game calls, each under an address built from the listener's port. Everything it knows is kept in
// memory for as long as it runs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.DependencyInjection;

namespace StandIns
{
    /// <summary>
    /// The game's servers on 127.0.0.1, a program of its own: <c>GameServer [--port N]</c> prints the address it
    /// listens on and runs until its standard input closes (the player runs it as a child process: in the game's
    /// process it would set up the game's static types, such as its data ids, before the game does).
    /// </summary>
    public sealed class GameServer : IDisposable
    {
        /// <summary>The port the shipped ClientBootstrapperConfiguration names.</summary>
        public const int DefaultPort = 47810;

        private readonly HttpListener listener = new HttpListener();
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private Thread loop;

        private GameServer(int port)
        {
            this.BaseUri = new Uri($"http://127.0.0.1:{port}/");
            this.Accounts = new Accounts();
            this.Feed = new Feed(this.Accounts);
            this.Services = new Services(this.Accounts, this.Feed);
            this.Bootstrap = new Bootstrap(this.BaseUri);
        }

        /// <summary>http://127.0.0.1:PORT/</summary>
        public Uri BaseUri { get; }

        internal Accounts Accounts { get; }
        internal Feed Feed { get; }
        internal Services Services { get; }
        internal Bootstrap Bootstrap { get; }

        /// <summary>Starts listening on 127.0.0.1:<paramref name="port"/> (0: a free port).</summary>
        public static GameServer Start(int port = DefaultPort)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            var server = new GameServer(port);
            server.listener.Prefixes.Add(server.BaseUri.ToString());
            server.listener.Start();
            server.loop = new Thread(server.Serve) { IsBackground = true, Name = "GameServer" };
            server.loop.Start();
            return server;
        }

        public void Stop()
        {
            if (this.stopping.IsCancellationRequested)
            {
                return;
            }
            this.stopping.Cancel();
            this.Feed.CloseAll();
            try { this.listener.Stop(); this.listener.Close(); } catch (ObjectDisposedException) { }
        }

        public void Dispose() => this.Stop();

        /// <summary>
        /// Writes ClientBootstrapperConfiguration.xml into <paramref name="streamingAssetsFolder"/>, pointing the
        /// client bootstrapper at the server on <paramref name="baseUri"/> (for a start that runs the server on
        /// another port than the default).
        /// </summary>
        public static void WriteClientConfiguration(string streamingAssetsFolder, Uri baseUri)
        {
            Directory.CreateDirectory(streamingAssetsFolder);
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("ClientBootstrapperOptions");
            root.SetAttribute("UseBootstrapUrl", "true");
            root.SetAttribute("BootstrapUrl", new Uri(baseUri, Bootstrap.BootstrapPath).ToString());
            root.SetAttribute("DefaultEnvironmentName", Bootstrap.EnvironmentName);
            document.AppendChild(root);
            document.Save(Path.Combine(streamingAssetsFolder, "ClientBootstrapperConfiguration.xml"));
        }

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
            }

            // The map trees the server writes read their configuration through the services, as in the game's tools.
            var services = ServiceProvider.Build(s => s.AddSingleton(new GameShared.Map.RStarTreeConfig()));
            ServiceProvider.Locator = () => services;
            // The data ids the static data rows name are registered here, as the game registers its own.
            using (new GameShared.DataIDService())
            using (GameServer server = Start(port))
            {
                Console.WriteLine($"GameServer listening on {server.BaseUri}");
                Console.Out.Flush();
                // Bounded by the host: it stops when its standard input closes (or "quit" is typed).
                string line;
                while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
                {
                }
            }
            return 0;
        }

        private void Serve()
        {
            while (!this.stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => this.Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            try
            {
                if (context.Request.IsWebSocketRequest)
                {
                    await this.Feed.AcceptAsync(context, this.stopping.Token);
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Reply reply = this.Bootstrap.TryServe(path)
                    ?? this.Services.Serve(context.Request.HttpMethod, path, context.Request.QueryString, context.Request.Headers["Authorization"], body)
                    ?? Reply.Problem(404, "Not Found", $"Nothing is served at {path}.");
                Write(context.Response, reply);
            }
            catch (Exception exc)
            {
                try { Write(context.Response, Reply.Problem(500, "Internal Server Error", exc.Message)); } catch (Exception) { }
            }
        }

        private static void Write(HttpListenerResponse response, Reply reply)
        {
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            response.Close();
        }
    }

    /// <summary>An HTTP answer: status, content type and bytes.</summary>
    internal sealed class Reply
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; } = "application/json";
        public byte[] Body { get; set; } = new byte[0];

        public static Reply Json(JToken json, int status = 200) =>
            new Reply { Status = status, Body = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None)) };

        public static Reply Bytes(byte[] bytes, string contentType = "application/octet-stream") =>
            new Reply { Body = bytes, ContentType = contentType };

        /// <summary>The MGP error body the clients read (MgpServiceError / HttpProblem).</summary>
        public static Reply Problem(int status, string title, string detail, string errorCode = null) =>
            Json(new JObject
            {
                ["problemType"] = "about:blank",
                ["title"] = title,
                ["detail"] = detail,
                ["errorCode"] = errorCode ?? title.ToUpperInvariant().Replace(' ', '_'),
                ["httpStatus"] = status,
            }, status);
    }
}
