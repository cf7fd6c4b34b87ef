/*
 * Runs the feed client end to end against two local servers, one serving the feed websocket and
 * the other answering the chat service's REST calls. The constructor points both service ids at
 * those servers and builds the client services for a signed-in account. In each test the chat
 * handler answers a subscribe request by pushing a subscribe acknowledgement onto the feed socket
 * that carries back the request's command id. The test then pushes feed events and waits for them
 * with timeouts, since they arrive on other threads. The collection attribute keeps tests that
 * swap ServiceProvider.Locator from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ChatServiceClient;
using FeedServiceClient;
using GameShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceClients;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Xunit;

namespace Game.Tests.ServiceClients
{
    /// <summary>
    /// The feed websocket: FeedService opens "feed" with the player's session token, a subscriber
    /// subscribes through its REST service, the server acknowledges on the socket, and a pushed
    /// event reaches the subscriber's typed [FeedEventData] listener.
    /// </summary>
    [Collection("ServiceProvider.Current")]
    public class FeedServiceTests : IDisposable
    {
        /// <summary>
        /// A category subscriber as the game writes them: kingdom chat, subscribed through the chat
        /// service, listening for chat events.
        /// </summary>
        class KingdomChatTestSubscriber : Subscriber
        {
            readonly ChatService chatService;

            public KingdomChatTestSubscriber(ChatService chatService, IUnityTaskScheduler scheduler, ILogManager logManager)
                : base(null, scheduler, logManager)
            {
                this.chatService = chatService;
                // Incoming events named "chat" are deserialized into ChatEvent before they reach
                // the listeners added under that name.
                RegisterEventType<ChatEvent>("chat");
            }

            protected override string[] Categories => new[] { "chat" };

            /// <summary>
            /// No category asks for history amounts, so the map is empty.
            /// </summary>
            protected override IDictionary<string, DataID> HistoryAmountIDsByCategory => new Dictionary<string, DataID>();

            /// <summary>
            /// Each subscribe is a chat service REST call carrying the command id the feed hands
            /// over; the local chat server echoes that id back on the socket.
            /// </summary>
            protected override IPromise SubscribeDeferred(Guid commandID) => chatService.KingdomChatSubscribeDeferred(commandID);

            protected override IPromise UnsubscribeDeferred(Guid commandID) => throw new NotSupportedException();
        }

        readonly LocalHttpServer chatServer = new LocalHttpServer();
        readonly SignedInAccountService account = new SignedInAccountService();
        readonly LocalFeedServer feedServer;
        readonly IServiceProvider services;
        readonly Func<IServiceProvider> previousLocator = ServiceProvider.Locator;

        public FeedServiceTests()
        {
            // The feed server gets the account's player id, the same id the subscribe path is
            // checked against.
            feedServer = new LocalFeedServer(account.Token.PlayerId);
            var endpoints = new Dictionary<string, Uri>
            {
                { FeedService.ServiceId, feedServer.BaseUri },
                { ChatService.ServiceId, chatServer.BaseUri },
            };
            services = ServiceClientWiring.Build(account, endpoints, s =>
            {
                s.AddSingleton<RipcordModel>();
                s.AddSingleton<FeedService>();
                s.AddSingleton<ChatService>();
            });
            // Feed events are deserialized with the game's JsonSerializer from the current provider.
            ServiceProvider.Locator = () => services;
        }

        public void Dispose()
        {
            // The locator goes back first, then the feed service is disposed when it is
            // disposable, and only then do the servers stop.
            ServiceProvider.Locator = previousLocator;
            (services.Get<FeedService>() as IDisposable)?.Dispose();
            feedServer.Dispose();
            chatServer.Dispose();
        }

        [Fact]
        public void Feed_connects_with_the_session_token_and_delivers_a_chat_event_to_its_subscriber()
        {
            Guid feedId = Guid.NewGuid(), sender = Guid.NewGuid();
            // The chat service acknowledges a subscription on the player's feed socket.
            chatServer.Handler = request =>
            {
                // Takes everything after "command_id=" to the end of the query, so a query ending
                // "command_id=abc" yields "abc"; the id has to be the last parameter.
                string commandId = request.Query.Substring(request.Query.IndexOf("command_id=") + "command_id=".Length);
                feedServer.Push(new JObject
                {
                    ["type"] = "subscribe",
                    ["feed_id"] = feedId.ToString(),
                    ["categories"] = new JArray("chat"),
                    ["data"] = new JObject { ["command_id"] = commandId },
                });
                // An empty 204 reply; the subscriber is acknowledged by the socket message, not by
                // this response.
                return (204, null);
            };
            var feed = services.Get<FeedService>();

            // Settle waits for the promise, so by this assertion the socket is open or the connect
            // has failed.
            Assert.True(feed.EnsureConnectedDeferred().Settle().IsSucceeded);
            Assert.True(feedServer.WaitOpened());
            // The session token goes in the query of the websocket URL.
            Assert.Contains("token=" + account.Token.RawToken, feedServer.OpenedWith.Query);

            // ImmediateUnityTaskScheduler lets events reach listeners without running Unity
            // frames.
            var subscriber = new KingdomChatTestSubscriber(services.Get<ChatService>(), new ImmediateUnityTaskScheduler(), services.Get<ILogManager>());
            ChatEvent received = null;
            // Delivery comes from another thread, so the test blocks on an event rather than
            // reading the field directly.
            var delivered = new ManualResetEventSlim();
            subscriber.AddListener<ChatEvent>("chat", (s, e) => { received = e; delivered.Set(); });

            Assert.True(feed.SubscribeDeferred(subscriber).Settle().IsSucceeded);
            // SpinUntil returns false on a timeout instead of throwing, so the next line turns a
            // timeout into a failure.
            SpinWait.SpinUntil(() => subscriber.IsSubscribed, TimeSpan.FromSeconds(10));
            Assert.True(subscriber.IsSubscribed);
            // Exactly one chat request, the single subscribe.
            var subscribe = Assert.Single(chatServer.Requests);
            Assert.Equal("PUT", subscribe.Method);
            Assert.Equal($"/v1/player/{account.Token.PlayerId}/kingdom", subscribe.Path);

            feedServer.Push(new JObject
            {
                ["feed_id"] = feedId.ToString(),
                ["category"] = "chat",
                ["event_id"] = 7,
                ["created"] = "2020-01-02T03:04:05Z",
                ["data"] = new JObject
                {
                    ["type"] = "chat",
                    ["sender"] = sender.ToString(),
                    ["lang"] = "en",
                    ["message"] = new JObject { ["en"] = new JObject { ["clean"] = "hello" } },
                },
            });

            // The assertions below check the mapping: sender into Sender, message.en.clean into
            // TranslatedMessages["en"] and event_id 7 into Id.
            Assert.True(delivered.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(sender, received.Sender);
            Assert.Equal("hello", received.TranslatedMessages["en"]);
            Assert.Equal(7, received.Id);
        }

        [Fact]
        public void A_feed_disconnect_resubscribes_a_subscriber_on_two_of_its_channels_once_and_events_arrive_once()
        {
            Guid feedId = Guid.NewGuid();
            // The chat service acknowledges each subscription on two categories of one feed, so the
            // subscriber listens on two channels of that feed.
            chatServer.Handler = request =>
            {
                string commandId = request.Query.Substring(request.Query.IndexOf("command_id=") + "command_id=".Length);
                // Acknowledging two categories puts the subscriber on two channels of the one
                // feed.
                feedServer.Push(new JObject
                {
                    ["type"] = "subscribe",
                    ["feed_id"] = feedId.ToString(),
                    ["categories"] = new JArray("chat", "system"),
                    ["data"] = new JObject { ["command_id"] = commandId },
                });
                return (204, null);
            };
            var feed = services.Get<FeedService>();
            Assert.True(feed.EnsureConnectedDeferred().Settle().IsSucceeded);
            var subscriber = new KingdomChatTestSubscriber(services.Get<ChatService>(), new ImmediateUnityTaskScheduler(), services.Get<ILogManager>());
            int delivered = 0;
            // Interlocked, because the count is raised on the delivering thread and read on the
            // test thread.
            subscriber.AddListener<ChatEvent>("chat", (s, e) => Interlocked.Increment(ref delivered));
            Assert.True(feed.SubscribeDeferred(subscriber).Settle().IsSucceeded);
            Assert.True(SpinWait.SpinUntil(() => subscriber.IsSubscribed, TimeSpan.FromSeconds(10)));

            // The server drops the feed; the subscriber is resubscribed once (a second request
            // is waited for a second at most) and is subscribed again.
            feedServer.Push(new JObject
            {
                ["type"] = "disconnect",
                ["data"] = new JObject { ["feeds"] = new JArray(feedId.ToString()) },
            });
            // Two requests are the first subscribe plus one resubscribe.
            Assert.True(SpinWait.SpinUntil(() => chatServer.Requests.Count >= 2, TimeSpan.FromSeconds(10)));
            // This extra second gives a duplicate resubscribe time to appear; its result is
            // ignored because the count is asserted at the end.
            SpinWait.SpinUntil(() => chatServer.Requests.Count > 2, TimeSpan.FromSeconds(1));
            Assert.True(SpinWait.SpinUntil(() => subscriber.IsSubscribed, TimeSpan.FromSeconds(10)));

            // Pushed on the chat category only; both channels belong to this feed, so a doubled
            // listener would count the event twice.
            feedServer.Push(new JObject
            {
                ["feed_id"] = feedId.ToString(),
                ["category"] = "chat",
                ["event_id"] = 8,
                ["created"] = "2020-01-02T03:04:05Z",
                ["data"] = new JObject
                {
                    ["type"] = "chat",
                    ["sender"] = Guid.NewGuid().ToString(),
                    ["lang"] = "en",
                    ["message"] = new JObject { ["en"] = new JObject { ["clean"] = "hello again" } },
                },
            });

            // The event reaches the subscriber once, not once per resubscribe.
            Assert.True(SpinWait.SpinUntil(() => delivered > 0, TimeSpan.FromSeconds(10)));
            // Waits up to a second for a duplicate delivery before the exact counts are asserted.
            SpinWait.SpinUntil(() => delivered > 1, TimeSpan.FromSeconds(1));
            // Still two requests after the event: one resubscribe despite the two channels.
            Assert.Equal(2, chatServer.Requests.Count);
            Assert.Equal(1, delivered);
        }
    }
}
