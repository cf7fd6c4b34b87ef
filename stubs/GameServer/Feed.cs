// Stands in for the game's servers: the feed service. A websocket at /v1/player/{player id}?token={session token}
// carries JSON text frames: the client's commands (get_events, get_longdata, set_location, unsubscribe) are answered
// with {type, feed_id, category, data: {command_id, message, status_code, ...}}; subscriptions made through the REST
// services are acknowledged over the player's socket ({type: "subscribe", feed_id, feed_name, categories,
// latest_event_ids, data: {command_id, ...}}); events published to a feed ({feed_id, category, event_id, id, created,
// data}) go to the sockets subscribed to it; a player's own feed (player:{id}, whose feed id is the player's id) needs
// no subscription and goes to that player's sockets. Nothing is sent on a socket before the client's first frame or before
// one second has passed since it opened (a message that reaches websocket-sharp while it is still opening is lost).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    internal sealed class Feed
    {
        private const int HistoryLimit = 200;

        /// <summary>One feed: its id, name and events by category.</summary>
        private sealed class Channel
        {
            public Guid Id = Guid.NewGuid();
            public string Name;
            public long LastEventId;
            public readonly Dictionary<string, List<JObject>> Events = new Dictionary<string, List<JObject>>();
        }

        private sealed class Connection
        {
            public Player Player;
            public WebSocket Socket;
            public volatile bool Ready;
            public readonly ConcurrentQueue<string> Outbox = new ConcurrentQueue<string>();
            public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);

            public void Send(JObject message)
            {
                this.Outbox.Enqueue(message.ToString(Formatting.None));
                this.Signal.Release();
            }
        }

        private readonly Accounts accounts;
        private readonly ConcurrentDictionary<string, Channel> channelsByName = new ConcurrentDictionary<string, Channel>();
        private readonly ConcurrentDictionary<Guid, Channel> channelsById = new ConcurrentDictionary<Guid, Channel>();
        private readonly List<Connection> connections = new List<Connection>();
        /// <summary>Per player: the (feed, category) pairs it subscribed to, and acks waiting for its next socket.</summary>
        private readonly ConcurrentDictionary<Guid, HashSet<(Guid, string)>> subscriptions = new ConcurrentDictionary<Guid, HashSet<(Guid, string)>>();
        private readonly ConcurrentDictionary<Guid, ConcurrentQueue<JObject>> waiting = new ConcurrentDictionary<Guid, ConcurrentQueue<JObject>>();

        public Feed(Accounts accounts)
        {
            this.accounts = accounts;
        }

        private Channel GetChannel(string name)
        {
            return this.channelsByName.GetOrAdd(name, n =>
            {
                var channel = new Channel { Name = n };
                this.channelsById[channel.Id] = channel;
                return channel;
            });
        }

        /// <summary>A subscription (or unsubscription) made through a REST service, acknowledged over the feed.</summary>
        public void Subscribe(Player player, string feedName, IList<string> categories, Guid commandId, bool subscribe)
        {
            Channel channel = this.GetChannel(feedName);
            var latest = new JObject();
            HashSet<(Guid, string)> subscribed = this.subscriptions.GetOrAdd(player.Id, _ => new HashSet<(Guid, string)>());
            lock (channel)
            {
                lock (subscribed)
                {
                    foreach (string category in categories)
                    {
                        if (subscribe) subscribed.Add((channel.Id, category)); else subscribed.Remove((channel.Id, category));
                        List<JObject> events;
                        latest[category] = channel.Events.TryGetValue(category, out events) && events.Count > 0 ? (long)events[events.Count - 1]["event_id"] : 0L;
                    }
                }
            }

            var ack = new JObject
            {
                ["type"] = subscribe ? "subscribe" : "unsubscribe",
                ["feed_id"] = channel.Id,
                ["feed_name"] = channel.Name,
                ["categories"] = new JArray(categories.ToArray()),
                ["latest_event_ids"] = latest,
                ["data"] = Status(commandId, 200, "OK"),
            };
            Connection[] open = this.ConnectionsOf(player.Id);
            if (open.Length == 0)
            {
                this.waiting.GetOrAdd(player.Id, _ => new ConcurrentQueue<JObject>()).Enqueue(ack);
            }
            foreach (Connection connection in open)
            {
                connection.Send(ack);
            }
        }

        /// <summary>Adds an event to a feed and sends it to every socket subscribed to that feed and category.</summary>
        public JObject Publish(string feedName, string category, JObject data)
        {
            Channel channel = this.GetChannel(feedName);
            JObject feedEvent;
            lock (channel)
            {
                feedEvent = new JObject
                {
                    ["feed_id"] = channel.Id,
                    ["category"] = category,
                    ["event_id"] = ++channel.LastEventId,
                    // A get_events reply names it "id" (BrokeredGetEventsCommand copies it to event_id).
                    ["id"] = channel.LastEventId,
                    ["created"] = DateTime.UtcNow,
                    ["data"] = data,
                };
                List<JObject> events;
                if (!channel.Events.TryGetValue(category, out events))
                {
                    channel.Events[category] = events = new List<JObject>();
                }
                events.Add(feedEvent);
                if (events.Count > HistoryLimit) events.RemoveAt(0);
            }

            Connection[] all;
            lock (this.connections) all = this.connections.ToArray();
            foreach (Connection connection in all)
            {
                HashSet<(Guid, string)> subscribed;
                bool isSubscribed = false;
                if (this.subscriptions.TryGetValue(connection.Player.Id, out subscribed))
                {
                    lock (subscribed) isSubscribed = subscribed.Contains((channel.Id, category));
                }
                if (isSubscribed)
                {
                    connection.Send(feedEvent);
                }
            }
            return feedEvent;
        }

        /// <summary>Adds an event to a player's own feed (player:{id}, whose feed id is the player's id), sent to that player.</summary>
        public JObject PublishToPlayer(Guid playerId, string category, JObject data)
        {
            string name = this.PlayerChannel(playerId).Name;
            HashSet<(Guid, string)> subscribed = this.subscriptions.GetOrAdd(playerId, _ => new HashSet<(Guid, string)>());
            lock (subscribed) subscribed.Add((playerId, category));
            return this.Publish(name, category, data);
        }

        /// <summary>A player's own feed: there from the player's first socket, as the client's commands (set_location) name it.</summary>
        private Channel PlayerChannel(Guid playerId) => this.channelsByName.GetOrAdd("player:" + playerId, n =>
        {
            var channel = new Channel { Id = playerId, Name = n };
            this.channelsById[channel.Id] = channel;
            return channel;
        });

        public async Task AcceptAsync(HttpListenerContext context, CancellationToken stopping)
        {
            string[] segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            Player player = this.accounts.Authenticate(context.Request.QueryString["token"]);
            Guid pathPlayer;
            if (segments.Length != 3 || segments[0] != "v1" || segments[1] != "player" || !Guid.TryParse(segments[2], out pathPlayer)
                || player == null || player.Id != pathPlayer)
            {
                context.Response.StatusCode = player == null ? 401 : 404;
                context.Response.Close();
                return;
            }
            this.PlayerChannel(player.Id);

            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var connection = new Connection { Player = player, Socket = socket };
            ConcurrentQueue<JObject> queued;
            if (this.waiting.TryRemove(player.Id, out queued))
            {
                foreach (JObject message in queued) connection.Send(message);
            }
            lock (this.connections) this.connections.Add(connection);

            Task sender = this.SendLoop(connection, stopping);
            _ = Task.Delay(1000, stopping).ContinueWith(_ => { connection.Ready = true; connection.Signal.Release(); });
            try
            {
                var buffer = new byte[64 * 1024];
                var text = new StringBuilder();
                while (socket.State == WebSocketState.Open && !stopping.IsCancellationRequested)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    string frame = text.ToString();
                    text.Clear();
                    if (!connection.Ready)
                    {
                        connection.Ready = true;
                        connection.Signal.Release();
                    }
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        JObject reply = this.Answer(frame);
                        if (reply != null) connection.Send(reply);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (this.connections) this.connections.Remove(connection);
                connection.Signal.Release();
                await sender;
                socket.Dispose();
            }
        }

        private async Task SendLoop(Connection connection, CancellationToken stopping)
        {
            try
            {
                while (!stopping.IsCancellationRequested)
                {
                    await connection.Signal.WaitAsync(stopping);
                    bool open;
                    lock (this.connections) open = this.connections.Contains(connection);
                    if (!open || connection.Socket.State != WebSocketState.Open) return;
                    string message;
                    while (connection.Ready && connection.Outbox.TryDequeue(out message))
                    {
                        await connection.Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, stopping);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The answer to one client command: {command, command_id, data}.</summary>
        private JObject Answer(string frame)
        {
            JObject command;
            try { command = JObject.Parse(frame); } catch (JsonException) { return null; }
            string name = (string)command["command"];
            Guid commandId;
            if (name == null || !Guid.TryParse((string)command["command_id"], out commandId))
            {
                return null;
            }
            JObject data = command["data"] as JObject ?? new JObject();
            Channel channel = this.FindChannel(data);
            string category = (string)data["category"];
            var reply = new JObject { ["type"] = name };
            if (channel != null) reply["feed_id"] = channel.Id;
            if (category != null) reply["category"] = category;

            switch (name)
            {
                case "get_events":
                    if (channel == null)
                    {
                        reply["data"] = Status(commandId, 404, "Feed not found", "FEED_NOT_FOUND");
                        break;
                    }
                    long lastSeen = (long?)data["last_seen_id"] ?? 0;
                    int count = (int?)data["last_n_events"] ?? (int?)data["limit"] ?? HistoryLimit;
                    DateTime? since = (DateTime?)data["since"];
                    List<JObject> events;
                    lock (channel)
                    {
                        events = channel.Events.Where(e => category == null || e.Key == category).SelectMany(e => e.Value)
                            .Where(e => (long)e["event_id"] > lastSeen && (since == null || (DateTime)e["created"] > since.Value))
                            .OrderBy(e => (long)e["event_id"]).ToList();
                    }
                    JObject status = Status(commandId, 200, "OK");
                    status["events"] = new JArray(events.Skip(Math.Max(0, events.Count - count)).Select(e => e.DeepClone()));
                    reply["data"] = status;
                    break;

                case "get_longdata":
                    long eventId = (long?)data["event_id"] ?? 0;
                    JObject found = null;
                    if (channel != null)
                    {
                        lock (channel) found = channel.Events.SelectMany(e => e.Value).FirstOrDefault(e => (long)e["event_id"] == eventId);
                    }
                    JObject longData = found != null ? Status(commandId, 200, "OK") : Status(commandId, 404, "Event not found", "EVENT_NOT_FOUND");
                    if (found != null) longData["event"] = found.DeepClone();
                    reply["data"] = longData;
                    break;

                case "set_location":
                case "unsubscribe":
                    reply["data"] = channel != null ? Status(commandId, 200, "OK") : Status(commandId, 404, "Feed not found", "FEED_NOT_FOUND");
                    break;

                default:
                    reply["data"] = Status(commandId, 400, $"Unknown command \"{name}\"", "INVALID_COMMAND");
                    break;
            }
            return reply;
        }

        private Channel FindChannel(JObject data)
        {
            Guid id;
            Channel channel;
            if (Guid.TryParse((string)data["feed_id"] ?? (string)data["FeedID"] ?? "", out id) && this.channelsById.TryGetValue(id, out channel))
            {
                return channel;
            }
            string name = (string)data["feed_name"];
            return name != null && this.channelsByName.TryGetValue(name, out channel) ? channel : null;
        }

        private static JObject Status(Guid commandId, int status, string message, string errorCode = null)
        {
            var data = new JObject { ["command_id"] = commandId, ["message"] = message, ["status_code"] = status };
            if (errorCode != null) data["error_code"] = errorCode;
            return data;
        }

        private Connection[] ConnectionsOf(Guid playerId)
        {
            lock (this.connections) return this.connections.Where(c => c.Player.Id == playerId).ToArray();
        }

        public void CloseAll()
        {
            Connection[] all;
            lock (this.connections) all = this.connections.ToArray();
            foreach (Connection connection in all)
            {
                try { connection.Socket.Abort(); } catch (Exception) { }
            }
        }
    }
}
