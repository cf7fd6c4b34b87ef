/*
 * These tests drive client game rules through a GameHarness whose server replies come from a
 * handler each test sets. They cover six paths: a server error status on a chat post reaching a
 * notification error handler, a failed queued claim not blocking the next entry, later override
 * fetches replacing earlier ones, a confirmed gold spend passing its argument through the panel to
 * the command, a tutorial module without stages completing, and a feed chat event becoming a chat
 * model entry. Tests that need main-thread work start MonoBehaviourHost and pump frames with
 * UnityPlayerLoop.RunFrame, shutting it down afterwards only if it was not already running.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using FeedServiceClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceClients;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using GameShared.Error;
using ErrorHandlerServiceCollectionExtensions = global::GameClient.Error.ErrorHandlerServiceCollectionExtensions;
using Game.Tests.ServiceClients;
using Turbine.DependencyInjection;
using UnityEngine;
using Xunit;
using ChatFeed = global::GameClient.ChatFeed;
using ChatModel = global::GameClient.ChatModel;
using AllegianceModel = global::GameClient.Allegiance.AllegianceModel;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;
using KingdomChatSubscriber = global::GameClient.KingdomChatSubscriber;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The rules the game's jobs rest on: how a server's error status reaches the game's error
    /// handler, and how a feed event reaches its model.
    /// </summary>
    public class GameRuleTests
    {
        /// <summary>
        /// Records the errors that reach the notification display (in the game a scene panel).
        /// </summary>
        sealed class NotificationDisplayRecorder : IErrorHandler<GenericNotificationErrorStatus>
        {
            /// <summary>
            /// Handle may run on another thread than the test, so every write here and every read
            /// in the test locks on this list itself.
            /// </summary>
            public readonly List<GenericNotificationErrorStatus> Shown = new List<GenericNotificationErrorStatus>();

            /// <summary>
            /// Keeps only the error's status, not the exception, and returns true for every error
            /// it receives.
            /// </summary>
            public bool Handle(GameException<GenericNotificationErrorStatus> error)
            {
                lock (Shown) Shown.Add(error.status);
                return true;
            }
        }

        [Fact]
        public void Server_error_on_a_chat_post_reaches_the_common_error_handler_and_is_shown_as_a_notification()
        {
            var display = new NotificationDisplayRecorder();
            // The finally block uses this to shut down only a host this test started, leaving a
            // host that was already up running.
            bool hostWasUp = MonoBehaviourHost.IsInitialized;
            using (var game = new GameHarness(services =>
            {
                // As RoninGame.ConfigureServices registers them; the display stands in for the scene's panel.
                ErrorHandlerServiceCollectionExtensions.AddErrorDisplays(services);
                ErrorHandlerServiceCollectionExtensions.AddErrorHandlers(services);
                // Registered as this exact instance, so the test can inspect what the game's error
                // path delivered to it.
                services.AddSingleton<IErrorHandler<GenericNotificationErrorStatus>>(display);
                services.AddSingleton<ChatFeed>();
                services.AddSingleton<ChatModel>();
                services.AddSingleton<AllegianceModel>();
                global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
            }))
            {
                try
                {
                    // CommonErrorHandler shows the notification on the Unity main thread.
                    MonoBehaviourHost.Initialize();
                    // Every request gets a 500 with a JSON body whose errorCode the test expects
                    // to surface as the ErrorID named "CommonError.Server".
                    game.Server.Handler = r => (500, "{\"errorCode\":\"ERROR_SERVER\",\"httpStatus\":500,\"title\":\"boom\"}");
                    var model = game.Get<ChatModel>();
                    model.ActiveChannel = ChatFeed.Channel.Kingdom;
                    model.Message = "hello";

                    model.SendMessageCommand.Execute(null);

                    // Each poll runs one Unity frame so work queued for the main thread can
                    // execute; after 10 seconds without a recorded error the test fails with the
                    // message below.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() =>
                    {
                        UnityPlayerLoop.RunFrame();
                        lock (display.Shown) return display.Shown.Count > 0;
                    }, TimeSpan.FromSeconds(10)), "no error reached the notification display");
                    // Single here, and on the requests below, means the 500 produced exactly one
                    // notification and no second request.
                    var shown = Assert.Single(display.Shown);
                    Assert.Equal("CommonError.Server", shown.ErrorID.Name);
                    Assert.Single(game.Server.Requests);
                }
                finally
                {
                    if (!hostWasUp)
                    {
                        MonoBehaviourHost.Shutdown();
                        UnityPlayerLoop.RunFrame();
                    }
                }
            }
        }

        [Fact]
        public void A_queued_quest_claim_whose_request_fails_lets_the_next_queued_claim_run()
        {
            // QuestModel.ClaimQuestDeferred queues each claim's request on its GamePriorityQueue.
            bool hostWasUp = MonoBehaviourHost.IsInitialized;
            MonoBehaviourHost.Initialize();
            try
            {
                // Both entries have priority 1; the first returns a promise that stays pending
                // until failed below, and the second only records that it was called.
                var queue = new GamePriorityQueue();
                var firstClaim = new Deferred();
                bool secondClaimSent = false;
                queue.AddFuncPriorityQueueEntry<QuestResponsePriorityQueueEntry>(() => firstClaim.Promise, 1);
                queue.AddFuncPriorityQueueEntry<QuestResponsePriorityQueueEntry>(() => { secondClaimSent = true; return Promise.FromSuccess(); }, 1);

                // No frame is pumped between this failure and the assertions, so the queue must
                // start the second entry synchronously from the first entry's failure.
                firstClaim.Fail(new Exception("claim refused"));

                Assert.True(secondClaimSent);
                // Both entries must have left the queue, including the failed one.
                Assert.True(queue.IsPriorityQueueEmpty());
            }
            finally
            {
                if (!hostWasUp)
                {
                    MonoBehaviourHost.Shutdown();
                    UnityPlayerLoop.RunFrame();
                }
            }
        }

        [Fact]
        public void A_later_ripcord_override_from_the_server_replaces_the_earlier_one()
        {
            using (var game = new GameHarness())
            {
                // The harness enables this named switch before the model is fetched, and the loop
                // then overrides it from the server.
                game.EnableRipcords("ripcord_Rally");
                var rally = DataID.GetOrCreate("ripcord_Rally");
                var ripcords = game.Get<RipcordModel>();
                // Each game load fetches the overrides and hands them to the model (RoninGame.LoadGame).
                foreach (bool enabled in new[] { false, true })
                {
                    // Each pass answers the fetch with an override keyed by the DataID's numeric
                    // ID as a string; false comes first and true second, so the last assertion
                    // passes only if the later value replaces the earlier one.
                    game.Server.Handler = r => (200, new JObject { ["overrides"] = new JObject { [rally.ID.ToString()] = enabled } }.ToString());
                    // The fetch is settled before its Result is read, so the model is given a
                    // completed value.
                    var overrides = game.Get<RipcordServiceClient.RipcordService>().GetRipcordOverridesDeferred().Settle();

                    ripcords.UpdateRipcordOverrides(overrides.Result);

                    Assert.Equal(enabled, ripcords.IsRipcordEnabledForCurrentEnvironment(rally));
                }
            }
        }

        /// <summary>
        /// The UI scene's panel queue, which here only keeps the panels it is given.
        /// </summary>
        sealed class RecordedPanelQueue : global::GameClient.PanelViewQueue
        {
            /// <summary>
            /// Holds each PanelOptions in call order; nothing is displayed.
            /// </summary>
            public readonly List<global::GameClient.PanelOptions> Enqueued = new List<global::GameClient.PanelOptions>();

            public override void EnqueuePanel(global::GameClient.PanelOptions panelOptions) => Enqueued.Add(panelOptions);
        }

        [Fact]
        public void A_confirmed_gold_spend_runs_the_command_with_the_callers_arguments()
        {
            // The switch is read once per run (GoldSpendConfirmationUtils); this run reads it here.
            var ripcordChecked = typeof(global::GameClient.GoldSpendConfirmationUtils).GetField("ripcordChecked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // Clearing the cached flag makes the switch enabled below be read during this test;
            // clearing it again in finally keeps a later test from inheriting this test's cached
            // value.
            ripcordChecked.SetValue(null, false);
            // Every GameObject created is listed so the finally block destroys it with
            // DestroyImmediate even when an assertion fails.
            var objects = new List<GameObject>();
            using (var game = new GameHarness())
            {
                try
                {
                    game.EnableRipcords("ripcord_GoldSpendConfirmation");
                    var queueObject = new GameObject("PanelViewQueue");
                    objects.Add(queueObject);
                    var queue = queueObject.AddComponent<RecordedPanelQueue>();
                    object received = null;
                    // The command stores whatever argument it is executed with.
                    var command = new global::Turbine.ComponentModel.RelayCommand(arg => received = arg);

                    // The test requires this call to enqueue exactly one panel on the recorded
                    // queue, not to run the command; "sword" is the argument expected back.
                    global::GameClient.DialogUtils.ConfirmGoldSpendDialog("Forge", "Spend 40 gold?", command, "sword");
                    // The panel's confirm button, as the queue shows it.
                    var panelObject = new GameObject("GoldSpendConfirm");
                    objects.Add(panelObject);
                    var panel = panelObject.AddComponent<global::GameClient.GoldSpendConfirmationView>();
                    var options = Assert.Single(queue.Enqueued);
                    // The panel gets the queued options as the queue would hand them over; since
                    // Execute is passed null below, a received value of "sword" must come from
                    // ModelInitArg.
                    panel.Initialize(options.ModelInitArg, options.panelType);
                    panel.ConfirmDialogCommand.Execute(null);

                    Assert.Equal("sword", received);
                }
                finally
                {
                    foreach (var gameObject in objects)
                        UnityEngine.Object.DestroyImmediate(gameObject);
                    ripcordChecked.SetValue(null, false);
                }
            }
        }

        [Fact]
        public void A_tutorial_module_without_stages_is_completed_once_and_not_played_again()
        {
            using (var game = new GameHarness(services =>
            {
                // As RoninGame.ConfigureServices registers them.
                services.AddSingleton<TutorialService>();
                services.AddSingleton<global::GameClient.Tutorial.TutorialLogicInjection>();
                // Registers TutorialLogicInjection as the IConditionGameLogicLocator through a
                // proxy, next to its own singleton registration above.
                services.AddProxy<global::GameShared.ClientLogic.IConditionGameLogicLocator, global::GameClient.Tutorial.TutorialLogicInjection>();
            }))
            using (var modes = new global::GameClient.GameModeManager())
            {
                // One module whose only row is a condition that stays met (the game starts in the Loading mode).
                game.LoadStaticRow<TutorialSequenceTable_V2>("tutorial_Empty", ",\"Priority\":1,\"Version\":1");
                // The table is loaded from JSON with a single value: a Condition row of subtype
                // CurrentGameMode whose parameter is the Loading mode.
                game.LoadStaticData<TutorialDataTable>(JsonConvert.SerializeObject(new
                {
                    values = new[]
                    {
                        new TutorialData { SequenceID = DataID.GetOrCreate("tutorial_Empty"), ModuleID = DataID.GetOrCreate("tutorial_Empty_Module"),
                            Type = TutorialData.DataType.Condition, SubTypeString = "CurrentGameMode", Parameters = new List<string> { "Loading" } },
                    },
                }));
                var tutorials = game.Get<TutorialService>();
                var completed = new List<int>();
                // Records the index of each completed module; the expected [0] after one Evaluate
                // means the single module completed exactly once.
                tutorials.OnModuleCompleted += (sequence, index) => completed.Add(index);

                tutorials.Evaluate();

                Assert.Equal(new[] { 0 }, completed);
                // After completing, the service must not still report the tutorial as running.
                Assert.False(tutorials.IsInProgress());
            }
        }

        [Fact]
        public void Kingdom_chat_event_from_the_feed_adds_an_entry_to_the_chat_model()
        {
            using (var game = new GameHarness(services =>
            {
                services.AddSingleton<ChatFeed>();
                services.AddSingleton<ChatModel>();
                services.AddSingleton<AllegianceModel>();
                global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
            }))
            using (var feedServer = new LocalFeedServer(game.Account.Token.PlayerId))
            {
                // Points the locator's entry for the feed service at the local server, so
                // FeedService connects there.
                game.Get<IMgpServiceLocator>()[FeedService.ServiceId] = feedServer.BaseUri;
                var feed = game.Get<FeedService>();
                try
                {
                    // The same feedId is used in the subscribe acknowledgment and in the chat
                    // event, so the event arrives on the acknowledged subscription.
                    Guid feedId = Guid.NewGuid(), sender = Guid.NewGuid();
                    // The chat service acknowledges a subscription on the player's feed socket.
                    game.Server.Handler = request =>
                    {
                        // Takes everything after "command_id=" up to the end of the query; for
                        // "?command_id=abc" IndexOf gives 1, plus 11 is 12, yielding "abc", so the
                        // id must be the query's last parameter.
                        string commandId = request.Query.Substring(request.Query.IndexOf("command_id=") + "command_id=".Length);
                        feedServer.Push(new JObject
                        {
                            ["type"] = "subscribe",
                            ["feed_id"] = feedId.ToString(),
                            ["categories"] = new JArray(KingdomChatSubscriber.ChatCategory),
                            ["data"] = new JObject { ["command_id"] = commandId },
                        });
                        // The PUT itself gets an empty 204; the acknowledgment travels over the
                        // feed socket instead, carrying the request's command_id.
                        return (204, null);
                    };
                    // ChatFeed's kingdom subscriber with ChatModel.Initialize's listener on it (ChatFeed subscribes only
                    // once PlayerModel knows the player's home on the map).
                    // A sender without a saved banner gets the default player house's banner.
                    game.LoadStaticRow<BannerHouseTable>("house_default", ",\"DefaultPlayer\":true,\"BannerDesc\":{}");
                    var model = game.Get<ChatModel>();
                    // The subscriber is built directly and given the model's kingdom-chat handler
                    // for the chat category.
                    var subscriber = new KingdomChatSubscriber(StaticDataProvider.Get<GameConstantTable>(), game.Get<IUnityTaskScheduler>(), game.Get<ILogManager>());
                    subscriber.AddListener<ChatEvent>(KingdomChatSubscriber.ChatCategory, model.ChatFeed_KingdomChatMessageReceived);

                    // Connect must succeed before subscribing, and the acknowledgment pushed from
                    // the handler arrives asynchronously, so IsSubscribed is polled for up to 10
                    // seconds.
                    Assert.True(feed.EnsureConnectedDeferred().Settle().IsSucceeded);
                    Assert.True(feed.SubscribeDeferred(subscriber).Settle().IsSucceeded);
                    Assert.True(SpinWait.SpinUntil(() => subscriber.IsSubscribed, TimeSpan.FromSeconds(10)));

                    // The event carries the message per language under "clean" and the sender's
                    // player namespace with a name and an empty banner.
                    feedServer.Push(new JObject
                    {
                        ["feed_id"] = feedId.ToString(),
                        ["category"] = KingdomChatSubscriber.ChatCategory,
                        ["event_id"] = 7,
                        ["created"] = "2020-01-02T03:04:05Z",
                        ["data"] = new JObject
                        {
                            ["type"] = "chat",
                            ["sender"] = sender.ToString(),
                            ["lang"] = "en",
                            ["message"] = new JObject { ["en"] = new JObject { ["clean"] = "the north remembers" } },
                            ["metadata"] = new JObject
                            {
                                ["owners"] = new JObject
                                {
                                    [sender.ToString()] = new JObject
                                    {
                                        ["namespaces"] = new JObject
                                        {
                                            ["allegiance"] = new JObject(),
                                            ["player"] = new JObject { ["name"] = "Arya", ["banner"] = "" },
                                            ["sop"] = new JObject(),
                                        },
                                    },
                                },
                            },
                        },
                    });

                    // Delivery to the model is asynchronous, so the count is polled for up to 10
                    // seconds before the entry is inspected.
                    Assert.True(SpinWait.SpinUntil(() => model.KingdomChatEntries.Count > 0, TimeSpan.FromSeconds(10)), "no chat entry reached the model");
                    var entry = Assert.Single(model.KingdomChatEntries);
                    Assert.Equal(sender, entry.Sender);
                    Assert.Equal("Arya", entry.Name);
                    Assert.Equal("the north remembers", entry.Translations["en"]);
                    // The subscription PUT must be the only request to the game server, sent to
                    // the player's kingdom path.
                    var subscribe = Assert.Single(game.Server.Requests);
                    Assert.Equal("PUT", subscribe.Method);
                    Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/kingdom", subscribe.Path);
                }
                finally
                {
                    (feed as IDisposable)?.Dispose();
                }
            }
        }
    }
}
