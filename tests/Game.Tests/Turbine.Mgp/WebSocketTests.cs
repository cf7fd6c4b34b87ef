/*
 * Checks that the factory registered by AddWebSocketSharpFactory can connect to a loopback server,
 * send a text message and receive the reply. The echo server is a single-use thread on an
 * HttpListener. It accepts one websocket, answers the first message with the same text prefixed by
 * "echo:", and then completes the close handshake the client starts when it is disposed.
 */
using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using Xunit;

namespace Game.Tests.Turbine.Mgp
{
    public class WebSocketTests
    {
        /// <summary>
        /// Bounds every blocking wait in both the test and the echo server, so a stuck step fails
        /// instead of hanging.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// A one-connection echo server on an HttpListener: a websocket-sharp server drops a message that arrives while
        /// its session is still opening (it dispatches it with delegate BeginInvoke, which .NET Core lacks).
        /// </summary>
        private static Thread StartEchoServer(HttpListener listener)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    // Accepts the upgrade with no subprotocol, and blocks until the test's client
                    // connects.
                    WebSocket socket = context.AcceptWebSocketAsync(null).GetAwaiter().GetResult().WebSocket;
                    var buffer = new byte[4096];
                    // Reads a single frame of at most 4096 bytes. received.Count covers only the
                    // bytes that fit in the buffer.
                    WebSocketReceiveResult received = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                    // For "hello", the reply is "echo:hello".
                    byte[] reply = Encoding.UTF8.GetBytes("echo:" + Encoding.UTF8.GetString(buffer, 0, received.Count));
                    socket.SendAsync(new ArraySegment<byte>(reply), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    // Answers the client's close so its dispose does not wait for the close timeout.
                    if (socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult().MessageType == WebSocketMessageType.Close)
                    {
                        socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(Timeout);
                    }
                }
                catch (Exception)
                {
                    // The listener is stopped when the test ends.
                }
            }) { IsBackground = true };
            // The thread is not joined. It ends after the close or when the listener stops, and
            // being a background thread it cannot hold up process exit.
            thread.Start();
            return thread;
        }

        [Fact]
        public void WebSocketSharpFactory_ConnectsSendsAndReceives()
        {
            // The port is freed by FreePort and bound again by the HttpListener below.
            int port = MgpTestServer.FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                StartEchoServer(listener);

                IServiceCollection services = new BasicServiceCollection();
                services.AddNullLogManager();
                services.AddWebSocketSharpFactory(options => options.Timeout = TimeSpan.FromSeconds(5));
                IServiceProvider sp = new BasicServiceProvider(services);

                // Connecting is deferred, and GetResult blocks for up to Timeout until the
                // handshake completes.
                using (IWebSocket socket = sp.GetRequiredService<IWebSocketFactory>().CreateAndConnectDeferred(new Uri($"ws://127.0.0.1:{port}/v1/player")).GetResult(Timeout))
                using (var received = new ManualResetEventSlim())
                {
                    string message = null;
                    // message is assigned before Set, so once Wait returns true the main thread
                    // reads the received text.
                    socket.OnMessage += (s, e) =>
                    {
                        message = e.UTF8Data;
                        received.Set();
                    };

                    Assert.True(socket.CanSend);
                    socket.SendTextDeferred("hello").GetResult(Timeout);

                    // Waits for the handler on the socket's receive path. A false result means no
                    // reply arrived within Timeout.
                    Assert.True(received.Wait(Timeout));
                    Assert.Equal("echo:hello", message);
                }
            }
        }
    }
}
