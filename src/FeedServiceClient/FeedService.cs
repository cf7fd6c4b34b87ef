/*
 * Keeps one WebSocket open to the feed service for the current player and lets subscribers receive
 * feed events and send feed commands over it. Outgoing commands are serialized to JSON and sent on
 * the socket. Each command's response handler is stored under its command ID, and an incoming
 * response with that ID looks the handler up, removes it and runs it on the Unity task scheduler.
 * Other incoming messages go to the event broker first, then to the subscriber stored for their
 * feed ID and category. When the socket is lost, all subscribers are disconnected; when a new
 * socket is attached, they are subscribed again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Turbine;
using static Turbine.Guard;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.WebUtils;
using GameShared;
using GameShared.Error;

namespace FeedServiceClient
{
    /// <summary>
    /// Disposal unhooks the account event, closes the socket and empties the subscription store;
    /// public entry points call CheckDisposed before doing any work.
    /// </summary>
    public class FeedService : DisposableObject
    {
        /// <summary>
        /// Ripcord ID that turns on short data; it controls the short_data flag in the socket URL
        /// and whether long data may be requested.
        /// </summary>
        private static readonly string shortDataRipcordID = "ripcord_Feed_ShortData";

        /// <summary>
        /// Key used to look up the feed service base URI in the service locator.
        /// </summary>
        public const string ServiceId = "feed";
        /// <summary>
        /// Status codes from command responses; InterpretCommandErrorIfAny maps them to errors.
        /// </summary>
        public const int CommandSuccessStatusCode = 200;
        public const int CommandFeedNotModified = 304;
        public const int CommandBadResponseStatusCode = 400;
        
        /// <summary>
        /// Default page size for the GetEventsById and GetEventsByTime overloads when the caller
        /// gives no limit.
        /// </summary>
        private const int DefaultGetEventsLimit = 50;
        
        /// <summary>
        /// Set to the most recently constructed instance and reset to null on disposal.
        /// </summary>
        public static FeedService Current { get; private set; }

        protected ILogger Log { get; private set; }
        protected IMgpServiceLocator ServiceLocator { get; private set; }
        protected IWebSocketFactory WebSocketFactory { get; private set; }
        protected IAccountService AccountService { get; private set; }
        protected JsonSerializer JsonSerializer { get; }
        protected RipcordModel RipcordModel { get; }

        /// <summary>
        /// Resolved through the locator on each read, so a change in the locator applies to the
        /// next connection attempt.
        /// </summary>
        protected Uri FeedServiceLocation
        {
            get { return ServiceLocator[ServiceId]; }
        }

        /// <summary>
        /// Maps feed ID and category pairs to IFeedSubscriber instances, and also holds named
        /// subscribers still waiting for their feed ID.
        /// </summary>
        private FeedSubscriptionStore subscriptionStore;
        /// <summary>
        /// Handles Subscriber-based subscriptions, control messages and brokered commands; its
        /// FeedFailed event is forwarded to this class's FeedFailed.
        /// </summary>
        private EventBroker eventBroker;

        /// <summary>
        /// Only MaxRetries and GetDelay are read here, by CreateWebSocketDeferred. With MaxRetries
        /// = 5 there is at most one first attempt plus five retries.
        /// </summary>
        public IRetryPolicy RetryPolicy { get; } = new ExponentialBackoffRetryPolicy()
        {
            MaxRetries = 5,
            BaseRetryTime = 0.25d,
            MaxDelay = 15.0d
        };

        /// <summary>
        /// Raised when the socket cannot be connected after all retries, or when the socket reports
        /// an error.
        /// </summary>
        public event EventHandler<FeedFailureEventArgs> FeedFailed;

        private void OnFeedFailed(FeedFailureEventArgs e)
        {
            Log.Trace("OnFeedFailed {0} {1}", e.Context, e.Exception);
            if (FeedFailed != null)
            {
                FeedFailed(this, e);
            }
        }

        void EventBroker_FeedFailed(object sender, FeedFailureEventArgs e)
        {
            OnFeedFailed(e);
        }

        /// <summary>
        /// Thread-pool scheduler that runs command serialization and the socket send in
        /// SendFeedCommandDeferred.
        /// </summary>
        ITaskScheduler taskScheduler;
        
        /// <summary>
        /// Guards changes to subscriptionStore, and the loops over it done when a socket is
        /// attached or detached.
        /// </summary>
        private object subStoreLock = new object();

        /// <summary>
        /// Connection is not opened here; it starts from OnPlayerIdChanged once the account service
        /// reports a player ID.
        /// </summary>
        public FeedService(
            ILogManager logManager,
            IMgpServiceLocator serviceLocator,
            IWebSocketFactory webSocketFactory,
            JsonSerializer jsonSerializer,
            IAccountService accountService,
            RipcordModel ripcordModel)
        {
            // Reassigning Current means a second instance replaces the first as the static
            // accessor.
            Current = this;
            Log = logManager.GetLogger<FeedService>();
            ServiceLocator = serviceLocator;
            WebSocketFactory = webSocketFactory;
            JsonSerializer = jsonSerializer;
            AccountService = accountService;
            // The socket URL holds the player ID and session token, so a player ID change drives
            // connection setup.
            AccountService.PlayerIdChanged += OnPlayerIdChanged;
            RipcordModel = ripcordModel;
            taskScheduler = ThreadPoolTaskScheduler.Instance;
            subscriptionStore = new FeedSubscriptionStore();
            eventBroker = new EventBroker(this, logManager);

            eventBroker.FeedFailed += EventBroker_FeedFailed;
        }

        /// <summary>
        /// The socket is detached before the store is cleared so that every stored subscriber still
        /// gets OnDisconnect.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();
            AccountService.PlayerIdChanged -= OnPlayerIdChanged;
            DetachWebSocket();
            subscriptionStore.Clear();
            Current = null;
        }

        /// <summary>
        /// A new player ID closes any open socket and starts a fresh connection. A null player ID
        /// is logged and the current socket is left open.
        /// </summary>
        void OnPlayerIdChanged(object sender, EventArgs args)
        {
            if (AccountService.PlayerId.HasValue)
            {
                var id = AccountService.PlayerId.Value;

                // An open socket belongs to the previous player, so it is dropped before
                // reconnecting.
                if (feedServiceSocket != null)
                {
                    Log.Error("PlayerId is unexpectedly changing to {0}", id);
                    DetachWebSocket();
                }

                Log.Info("Got a playerId: {0}", id);

                // The returned promise is not awaited; connection failures are reported through
                // the retry path and FeedFailed.
                EnsureConnectedDeferred();
            }
            else
            {
                Log.Error("PlayerId has become null!");
            }
        }
        
        /// <summary>
        /// Resolves with no request when short data is off, because full data then already arrives
        /// on the feed. It also does nothing when long data for this event has already arrived.
        /// Otherwise it sends one GetLongDataCommand for the event's feed and event IDs.
        /// </summary>
        public IPromise RequestLongDataDeferred(FeedEventData eventData)
        {
            // Long data exists only when the socket was opened with short_data enabled, so with
            // the ripcord off there is nothing to request.
            if (!RipcordModel.IsRipcordEnabledForCurrentEnvironment(FeedService.shortDataRipcordID))
            {
                Log.Trace("Short data is not enabled; ignoring request for long data");
                return Promise.Success;
            }

            if (eventData == null)
            {
                Log.Error("Requested long data for null FeedEventData object");
                return Promise.FromException(new System.ArgumentNullException("eventData"));
            }

            if (eventData.LongDataReceived)
            {
                Log.Trace("We've already received long data for this event; ignoring request for long data");
                return Promise.Success;
            }

            var command = new GetLongDataCommand(eventData, new GetLongDataCommandData
            {
                FeedID = eventData.FeedID,
                EventID = eventData.Id
            });
            
            Log.Trace("Sending get long data for {0}; FeedID = {1} EventID = {2}",
                eventData, eventData.FeedID, eventData.Id);

            // Failures are logged with the event and rethrown so the caller's promise still fails.
            return SendFeedCommandDeferred(command)
                .Catch((Exception exception) =>
                {
                    Log.Error("Get long data failed for {0} with error: {1}", eventData, exception);
                    throw exception;
                });
        }

        /// <summary>
        /// Public overload for the concrete Subscriber type; it routes to the ISubscriber
        /// implementation.
        /// </summary>
        public IPromise RequestHistoryDeferred(string category, Subscriber subscriber)
        {
            return RequestHistoryDeferred(category, subscriber as ISubscriber);
        }

        /// <summary>
        /// Each guard below resolves successfully with no request, so a subscriber with no history
        /// configured is not an error. For example, a constant of 20 and two feed IDs for the
        /// category sends two get-events commands, each with LastNEvents = 20.
        /// </summary>
        private IPromise RequestHistoryDeferred(string category, ISubscriber subscriber)
        {
            Log.Trace("RequestHistoryDeferred {0} {1}", category, subscriber);

            DataID historyAmountID;
            // The subscriber names a game constant for each category; the constant's value is the
            // number of past events to fetch.
            if (!subscriber.TryGetHistoryAmountID(category, out historyAmountID))
            {
                Log.Trace("{0} has no history amount ID for category {1}", subscriber, category);
                return Promise.Success;
            }

            GameConstant historyAmountConstant;
            if (!StaticDataProvider.Get<GameConstantTable>().TryGet(historyAmountID, out historyAmountConstant))
            {
                Log.Trace("{0} has no history amount configured for category {1}", subscriber, category);
                return Promise.Success;
            }

            // Zero or a negative count means no history is wanted.
            int lastNEvents = (int)historyAmountConstant.Value;
            if (lastNEvents <= 0)
            {
                Log.Trace("{0} has invalid history {1} configured for category {2}",
                    subscriber, lastNEvents, category);
                return Promise.Success;
            }

            if (subscriber.Subscription == null)
            {
                Log.Trace("{0} has no subscription information; it may not be subscribed", subscriber);
                return Promise.Success;
            }

            IEnumerable<Guid> ids;
            // A category may map to several feed IDs; each one gets its own command.
            if (!subscriber.Subscription.TryGetFeedID(category, out ids))
            {
                Log.Trace("{0} has no subscription information for category {1}", subscriber, category);
                return Promise.Success;
            }

            // History is fetched once per category; ReceivedHistory below sets the flag this
            // checks.
            if (subscriber.Subscription.CheckIfReceivedHistory(category))
            {
                Log.Trace("{0} already received history for category {1}; ignoring request", subscriber, category);
                return Promise.Success;
            }

            // This shared list is emptied for each call and filled with one promise per feed ID.
            getEventsPromises.Clear();
            foreach (Guid id in ids)
            {
                var command = new BrokeredGetEventsCommand(eventBroker, new GetEventsCommandData
                {
                    FeedID = id,
                    Category = category,
                    LastNEvents = lastNEvents
                });

                Log.Trace("Sending get events for {0}; FeedID = {1} Category = {2} LastNEvents = {3}",
                          subscriber, id, category, lastNEvents);

                getEventsPromises.Add(SendFeedCommandDeferred(command));
            }

            // History is marked received only when every command succeeds; if any fails, the error
            // is logged and rethrown, and a later call will try again.
            return Deferred.WhenAll(getEventsPromises)
                .Then(() =>
                {
                    subscriber.Subscription.ReceivedHistory(category);
                })
                .Catch((Exception exception) =>
                {
                    Log.Error("Get events failed for {0} with error: {1}", subscriber, exception);
                    throw exception;
                });
        }

        /// <summary>
        /// Fetches the last lastNEvents events of the subscriber's own feed, using its FeedId and
        /// FeedName.
        /// </summary>
        public IPromise GetEventsByCountDeferred(INamedFeedSubscriber subscriber, int lastNEvents)
        {
            return GetEventsByCountDeferred(subscriber, subscriber.FeedId, subscriber.FeedName, lastNEvents);
        }
        
        /// <summary>
        /// Count-based query: the command carries LastNEvents and no limit, cursor or time.
        /// </summary>
        public IPromise GetEventsByCountDeferred(IFeedSubscriber subscriber, Guid feedId, string feedName, int lastNEvents)
        {
            var command = new GetEventsCommand(subscriber, new GetEventsCommandData
            {
                FeedID = feedId,
                FeedName = feedName,
                LastNEvents = lastNEvents,
                Category = subscriber.Category,
            });

            return GetEventsInternalDeferred(subscriber, feedName, command);
        }

        /// <summary>
        /// Fetches events after lastSeenId from the subscriber's own feed, at most limit of them.
        /// </summary>
        public IPromise GetEventsByIdDeferred(INamedFeedSubscriber subscriber, int lastSeenId, int limit = DefaultGetEventsLimit)
        {
            return GetEventsByIdDeferred(subscriber, subscriber.FeedId, subscriber.FeedName, lastSeenId, limit);
        }
        
        /// <summary>
        /// ID-cursor query: the command carries LastSeenId and Limit, with the category taken from
        /// the subscriber.
        /// </summary>
        public IPromise GetEventsByIdDeferred(IFeedSubscriber subscriber, Guid feedId, string feedName, int lastSeenId, int limit = DefaultGetEventsLimit)
        {
            var command = new GetEventsCommand(subscriber, new GetEventsCommandData
            {
                FeedID = feedId,
                FeedName = feedName,
                LastSeenId = lastSeenId,
                Limit = limit,
                Category = subscriber.Category,
            });

            return GetEventsInternalDeferred(subscriber, feedName, command);
        }

        /// <summary>
        /// Fetches events since a time from the subscriber's own feed, at most limit of them.
        /// </summary>
        public IPromise GetEventsByTimeDeferred(INamedFeedSubscriber subscriber, DateTime since, int limit = DefaultGetEventsLimit)
        {
            return GetEventsByTimeDeferred(subscriber, subscriber.FeedId, subscriber.FeedName, since, limit);
        }
        
        /// <summary>
        /// Time-based query: the command carries Since and Limit.
        /// </summary>
        public IPromise GetEventsByTimeDeferred(IFeedSubscriber subscriber, Guid feedId, string feedName, DateTime since, int limit = DefaultGetEventsLimit)
        {
            var command = new GetEventsCommand(subscriber, new GetEventsCommandData
            {
                FeedID = feedId,
                FeedName = feedName,
                Since = since,
                Limit = limit,
                Category = subscriber.Category,
            });

            return GetEventsInternalDeferred(subscriber, feedName, command);
        }

        /// <summary>
        /// Shared send path for the three get-events forms; it adds feed-name error logging, then
        /// rethrows.
        /// </summary>
        IPromise GetEventsInternalDeferred(IFeedSubscriber subscriber, string feedName, GetEventsCommand command)
        {
            return SendFeedCommandDeferred(command)
                .Catch((Exception exception) =>
                {
                    Log.Error("Get events failed for feed: {0}, error: {1}", feedName, exception);
                    throw exception;
                });
        }

        /// <summary>
        /// Filled and cleared by the ISubscriber overload of SetLocationDeferred; the all-feeds
        /// overload builds its own local list.
        /// </summary>
        List<IPromise> setLocationPromises = new List<IPromise>();
        /// <summary>
        /// Sends a set-location command for every stored feed whose subscribers ask for location
        /// restriction, and resolves when all of them finish. With no such feeds it waits on an
        /// empty set.
        /// </summary>
        public IPromise SetLocationDeferred(short x, short y, short width, short height)
        {
            CheckDisposed();

            List<IPromise> setLocationPromises = new List<IPromise>();
            foreach (Guid feedID in subscriptionStore.GetAllFeeds())
            {
                if (ShouldRestrictLocation(feedID))
                {
                    setLocationPromises.Add(SetLocationDeferred(feedID, x, y, width, height));
                }
            }

            return Deferred.WhenAll(setLocationPromises);
        }

        /// <summary>
        /// The first subscriber stored for the feed decides. A feed with no entry, or with an empty
        /// subscriber list, is not restricted.
        /// </summary>
        private bool ShouldRestrictLocation(Guid feedID)
        {
            IEnumerable<IFeedSubscriber> suscribers;
            if (!subscriptionStore.TryGetSubscribers(feedID, out suscribers))
            {
                return false;
            }

            var subscriber = suscribers.FirstOrDefault();
            if (subscriber == null)
            {
                return false;
            }

            return subscriber.RestrictLocation;
        }

        public IPromise SetLocationDeferred(Subscriber subscriber, short x, short y, short width, short height)
        {
            return SetLocationDeferred(subscriber as ISubscriber, x, y, width, height);
        }

        /// <summary>
        /// Sends the location to every feed in the subscriber's subscription. A subscriber without
        /// subscription information resolves successfully with nothing sent.
        /// </summary>
        private IPromise SetLocationDeferred(ISubscriber subscriber, short x, short y, short width, short height)
        {
            Log.Trace("SetLocationDeferred {0}", subscriber);

            if (subscriber.Subscription == null)
            {
                Log.Trace("{0} has no subscription information; it may not be subscribed", subscriber);
                return Promise.Success;
            }

            // Copying into a HashSet removes repeated feed IDs, so each feed gets only one
            // command.
            var feedIDs = new HashSet<Guid>(subscriber.Subscription.AllFeedIDs);
            setLocationPromises.Clear();
            foreach (Guid id in feedIDs)
            {
                Log.Trace("Sending set location for {0}; FeedID = {1} X = {2} Y = {3} Width = {4} Height = {5}",
                    subscriber, id, x, y, width, height);

                setLocationPromises.Add(SetLocationDeferred(id, x, y, width, height));
            }

            return Deferred.WhenAll(setLocationPromises)
                .Catch((Exception exception) =>
                {
                    Log.Error("Set location failed for {0} with error: {1}", subscriber, exception);
                    throw exception;
                });
        }

        /// <summary>
        /// Builds and sends one SetLocationCommand for one feed, then logs and rethrows any
        /// failure.
        /// </summary>
        private IPromise SetLocationDeferred(Guid feedID, short x, short y, short width, short height)
        {
            var command = new SetLocationCommand(new SetLocationCommandData
            {
                FeedID = feedID,
                x = x,
                y = y,
                width = width,
                height = height
            });

            return SendFeedCommandDeferred(command)
                .Catch((Exception exception) =>
                {
                    Log.Error(String.Format("Set location failed for feed: {0}, error: {1}", feedID, exception));
                    throw exception;
                });
        }

        /// <summary>
        /// Its promise resolves only after the socket send finishes and the command's
        /// HandleResponse promise has settled. A failed HandleResponse fails the returned promise.
        /// CommandString must be non-empty, and CommandID must not match a handler still pending,
        /// because Dictionary.Add throws on a duplicate key.
        /// </summary>
        public IPromise SendFeedCommandDeferred<TData>(IFeedCommand<TData> feedCommand) where TData : new()
        {
            CheckDisposed();

            Argument.IsNotNull(feedCommand, "feedCommand");
            Argument.IsNotNullOrEmpty(feedCommand.CommandString, "CommandString");

            Log.Trace("Sending feed command {0}:{1}", feedCommand.CommandString, feedCommand.CommandID);

            // Bridges the response, which arrives later through OnSocketMessage, into the promise
            // chain returned to the caller.
            var handleResponseDeferred = new Deferred();

            // Stored under the command ID and run by TryParseCommandResponse when the matching
            // response arrives.
            var feedCommandResponseHandler = new CommandResponseHandler((
                response) =>
                {
                    return feedCommand.HandleResponse(response)
                        .Then(() =>
                        {
                            handleResponseDeferred.Succeed();
                        })
                        .Catch((ex) =>
                        {
                            handleResponseDeferred.Fail(ex);
                            throw ex;
                        });
                });

            // The handler is registered before the socket is fetched or the command sent, so a
            // reply that arrives quickly still finds it.
            lock (pendingResponseHandlers)
                pendingResponseHandlers.Add(feedCommand.CommandID, feedCommandResponseHandler);

            // The socket is fetched or created first. The JSON text is then written and sent on
            // the thread-pool scheduler, and the chain waits on handleResponseDeferred.
            return GetOrCreateWebSocket()
                .ThenWaitFor(taskScheduler, (webSocket) =>
                {
                    using (var writer = new StringWriter())
                    {
                        using (var jsonWriter = new JsonTextWriter(writer))
                        {
                            JsonSerializer.Serialize(jsonWriter, feedCommand);
                            return webSocket.SendTextDeferred(writer.ToString());
                        }
                    }
                }).ThenWaitFor(handleResponseDeferred.Promise);

        }

        /// <summary>
        /// Returns false only when the message has no "type" field, which marks it as a feed event
        /// and not a command response. Any typed message is consumed and returns true, even when no
        /// handler matches. Each handler is removed when found, so a response ID is handled at most
        /// once.
        /// </summary>
        bool TryParseCommandResponse(JObject feedMessage)
        {
            JToken type;
            // A message without "type" is left for subscriber dispatch in OnSocketMessage.
            if (!feedMessage.TryGetValue("type", out type)) {
                return false;
            }

            // The full "data" token is kept in Raw so handlers such as
            // HandleBulkSubscriptionResponse can read fields that CommandResponse does not map.
            var dataObj = feedMessage["data"];
            var commandResponse = dataObj.ToObject<CommandResponse>();
            commandResponse.Raw = dataObj;

            JToken feedID;
            if (feedMessage.TryGetValue("feed_id", out feedID)) {
                commandResponse.FeedID = (Guid)feedMessage["feed_id"];
            }

            JToken feedName;
            if (feedMessage.TryGetValue("feed_name", out feedName)) {
                commandResponse.FeedName = (string)feedMessage["feed_name"];
            }

            JToken category;
            if (feedMessage.TryGetValue("category", out category)) {
                commandResponse.Category = (string)feedMessage["category"];
            }
                

            CommandResponseHandler responseHandler = null;
            
            string stype = (string)type;
            // Bulk-subscribe responses are looked up only among bulk handlers; a miss returns
            // without checking the regular handlers.
            if (stype == "bulk-subscribe") {
              lock (pendingBulkResponseHandlers) {
                if (!pendingBulkResponseHandlers.TryGetValue(commandResponse.CommandID, out responseHandler)) {
                    Log.Error("Got a response for a bulk-subscribe command with ID {0}, but found no matching handler.", commandResponse.CommandID);
                    return true;
                }

                pendingBulkResponseHandlers.Remove(commandResponse.CommandID);
              }
            }

            // Every type other than bulk-subscribe is looked up among the regular handlers.
            if (responseHandler == null) {
              lock (pendingResponseHandlers) {
                if (!pendingResponseHandlers.TryGetValue(commandResponse.CommandID, out responseHandler)) {
                    Log.Error("Got a response for a command with ID {0}, but found no matching handler.", commandResponse.CommandID);
                    return true;
                }

                pendingResponseHandlers.Remove(commandResponse.CommandID);
              }
            }

            // Handlers run on the Unity scheduler and not on the socket's thread; a failing
            // handler's error is logged and marked handled there.
            var scheduler = ServiceProvider.Current.GetService<IUnityTaskScheduler>();

            scheduler.QueueTask(() =>
                {
                    responseHandler.Invoke(commandResponse)
                       .Catch(scheduler, (exception) =>
                       {
                             Log.Error("Feed Command Error: {0}", exception);
                             exception.TryHandle();
                       });
                   }
            );

            return true;
        }

        /// <summary>
        /// Turns a response status into an exception, or null for success. For example, 200 and 304
        /// give null, 400 gives InvalidCommandError, and any other code such as 500 gives
        /// UnknownError.
        /// </summary>
        internal static GameException<FeedCommandStatus> InterpretCommandErrorIfAny(CommandResponse response)
        {
            switch (response.StatusCode)
            {
                case CommandSuccessStatusCode:
                    return null;
                case CommandFeedNotModified:
                    return null; // feed not modified, not a failure
                case CommandBadResponseStatusCode:
                    return new GameException<FeedCommandStatus>(FeedCommandStatus.InvalidCommandError);
                default:
                    return new GameException<FeedCommandStatus>(FeedCommandStatus.UnknownError);
            }
        }

        /// <summary>
        /// Subscriber instances are handled entirely by the event broker, not by subscriptionStore.
        /// </summary>
        public IPromise SubscribeDeferred(Subscriber subscriber)
        {
            CheckDisposed();

            return eventBroker.SubscribeDeferred(subscriber);
        }

        /// <summary>
        /// Records the subscriber locally, then registers a handler for its subscribe response, or
        /// calls OnConnect at once if it needs no subscribe.
        /// </summary>
        public IPromise SubscribeDeferred(IFeedSubscriber subscriber)
        {
            CheckDisposed();

            // A named subscriber that needs a subscribe does not know its feed ID until the
            // response arrives, so it waits in the pending set. Any other subscriber is stored at
            // once under its FeedId and Category.
            if (subscriber is INamedFeedSubscriber && subscriber.RequiresSubscribe)
            {
                AddNamedSubscriber(subscriber as INamedFeedSubscriber);
            }
            else
            {
                AddSubscriber(subscriber);
            }

            return AttachSubscriberToFeedDeferred(subscriber);
        }

        /// <summary>
        /// Stores the subscriber under its own FeedId and Category.
        /// </summary>
        void AddSubscriber(IFeedSubscriber subscriber)
        {
            AddSubscriber(subscriber.FeedId, subscriber.Category, subscriber);
        }

        /// <summary>
        /// Stores one subscriber for each feed ID and category pair. Adding the same instance again
        /// does nothing; adding a different instance for a taken pair throws.
        /// </summary>
        void AddSubscriber(Guid feedId, string category, IFeedSubscriber subscriber)
        {
            Log.Info("Subscribing {0} to feed {1} with category {2}", subscriber.GetType().Name, feedId, category);
            IFeedSubscriber foundSubscriber;
            // The lookup runs outside subStoreLock; only the Add itself holds the lock.
            if (!subscriptionStore.TryGetSubscriber(feedId, category, out foundSubscriber))
            {
                lock (subStoreLock)
                {
                    subscriptionStore.Add(feedId, category, subscriber);
                }
            }
            else
            if (foundSubscriber != subscriber)
            {
                throw new Exception(String.Format("Attempted to add a new subscriber but we already have one for FeedId: {0} Category: {1}", subscriber.FeedId, subscriber.Category));
            }
        }

        /// <summary>
        /// Pending named subscribers move to the main store in TryHandleSubscriptionByNameResponse
        /// once the server returns their feed ID.
        /// </summary>
        void AddNamedSubscriber(INamedFeedSubscriber subscriber)
        {
            Log.Trace("Subscribing {0} to feed \"{1}\"", subscriber.GetType().Name, subscriber.FeedName);
            subscriptionStore.AddPending(subscriber);
        }

        /// <summary>
        /// Runs for new subscriptions and again for every stored subscriber each time a socket is
        /// attached. Subscribe() returns the command ID its response will carry, and this method
        /// registers the handler under that ID. Multi-named subscribers go to the bulk handler
        /// table, all others to the regular one.
        /// </summary>
        IPromise AttachSubscriberToFeedDeferred(IFeedSubscriber subscriber)
        {
            return Deferred.StartWaitFor(() =>
                {
                    // Subscribers that need no server subscribe are treated as connected at once.
                    if (!subscriber.RequiresSubscribe)
                    {
                        subscriber.OnConnect();
                        return Promise.Success;
                    }

                    // A Guid.Empty ID cannot be matched to a response, so no handler is registered
                    // and the error is logged.
                    var id = subscriber.Subscribe();
                    if (id == Guid.Empty)
                    {
                        Log.Error("You must provide a non-empty Guid for subscribing. Subscribing directly through the feedsocket is not supported. An endpoint should be used.");
                        return null;
                    }

                    // Bulk handlers must sit in the bulk table because TryParseCommandResponse
                    // looks up bulk-subscribe responses only there.
                    if (subscriber is IMultiNamedFeedSubscriber)
                    {
                        lock (pendingBulkResponseHandlers)
                        pendingBulkResponseHandlers.Add(id, new CommandResponseHandler(
                            response =>
                            {
                                HandleBulkSubscriptionResponse((IMultiNamedFeedSubscriber)subscriber, response);
                                return Promise.Success;
                            }));
                    }
                    else
                    {
                        lock (pendingResponseHandlers)
                        pendingResponseHandlers.Add(id, new CommandResponseHandler(
                            response =>
                                {
                                    HandleSubscribeResponse(subscriber, response);
                                    return Promise.Success;
                                }));
                    }

                    return Promise.Success;
                })
                .Catch((ex) =>
                    {
                        Log.Error("Subscribe failed for feed {1}: {0}", ex, subscriber.FeedId);
                        throw ex;
                    });
        }

        /// <summary>
        /// Named subscribers are handled by the name-based path; all others go to
        /// HandleSubscriptionResponse.
        /// </summary>
        void HandleSubscribeResponse(IFeedSubscriber subscriber, CommandResponse commandResponse)
        {
            if (TryHandleSubscriptionByNameResponse(subscriber, commandResponse))
            {
            }
            else
            {
                HandleSubscriptionResponse(subscriber, commandResponse);
            }
        }

        /// <summary>
        /// Returns false only for subscribers that are not named, so they fall through to the plain
        /// handler. For a named subscriber, an error status calls OnError and throws. Otherwise the
        /// feed ID from the response is stored on the subscriber, the subscriber is added to the
        /// store and OnConnect is called.
        /// </summary>
        bool TryHandleSubscriptionByNameResponse(IFeedSubscriber subscriber, CommandResponse commandResponse)
        {
            var namedSubscriber = subscriber as INamedFeedSubscriber;
            if (namedSubscriber == null)
            {
                return false;
            }

            // Removed from the pending set before checking the status, so a failed subscribe does
            // not leave it pending.
            subscriptionStore.RemovePending(namedSubscriber);

            var exception = InterpretCommandErrorIfAny(commandResponse);
            if (exception != null)
            {
                Log.Error(commandResponse.Raw.ToString());
                namedSubscriber.OnError(commandResponse.StatusCode, commandResponse.ErrorCode);
                throw exception;
            }

            if (commandResponse.FeedID == Guid.Empty)
            {
                Log.Error("Got a subscription response for a feed named {0} without a corresponding feed ID.", namedSubscriber.FeedName);
                return true;
            }

            // A feed ID that differs from the one held, for example Guid.Empty before the first
            // subscribe, marks a first connection. A reconnect to the same feed skips
            // OnFirstConnect.
            if (namedSubscriber.FeedId != commandResponse.FeedID)
            {
                namedSubscriber.OnFirstConnect();
            }
                
            // FeedId must be set before AddSubscriber, which reads it to build the store key.
            namedSubscriber.FeedId = commandResponse.FeedID;
            AddSubscriber(namedSubscriber);
            namedSubscriber.OnConnect();
            return true;
        }

        /// <summary>
        /// Reads the "subscriptions" array from the raw response data. For each entry, and for each
        /// of its categories, it reports first connect and stores the same subscriber under that
        /// feed and category. For example, one feed with categories "a" and "b" gives two store
        /// entries for this subscriber. OnConnect is called once, after all entries are stored.
        /// </summary>
        void HandleBulkSubscriptionResponse(IMultiNamedFeedSubscriber subscriber, CommandResponse commandResponse)
        {
            // A missing "subscriptions" field means the response is not bulk-shaped, so it throws.
            JToken subsToken = commandResponse.Raw["subscriptions"];
            if (subsToken == null) {
                throw new InvalidOperationException("Received non-bulk subscription response for multi-feed subscriber.");
            }

            foreach (var sub in subsToken) {
                Guid feedId = new Guid(sub.Value<string>("feed_id"));
                string feedName = sub.Value<string>("feed_name");

                foreach (var c in sub["categories"]) {
                    string category = c.Value<string>();

                    subscriber.OnFirstConnectWithNameAndId(feedName, feedId, category);
                    AddSubscriber(feedId, category, subscriber);
                }
            }

            subscriber.OnConnect();
        }

        /// <summary>
        /// Unlike InterpretCommandErrorIfAny, only status 200 counts as success here. On failure
        /// the subscriber gets OnError and is removed from the store.
        /// </summary>
        void HandleSubscriptionResponse(IFeedSubscriber subscriber, CommandResponse commandResponse)
        {
            if (commandResponse.StatusCode != CommandSuccessStatusCode)
            {
                subscriber.OnError(commandResponse.StatusCode, commandResponse.ErrorCode);
                lock (subStoreLock)
                {
                    subscriptionStore.Remove(subscriber);
                }
                return;
            }

            subscriber.OnConnect();
        }

        /// <summary>
        /// Subscriber instances unsubscribe through the event broker.
        /// </summary>
        public IPromise UnsubscribeDeferred(Subscriber subscriber)
        {
            CheckDisposed();

            return eventBroker.UnsubscribeDeferred(subscriber);
        }

        /// <summary>
        /// Throws on a null subscriber; otherwise the returned promise finishes after the
        /// unsubscribe command has been answered.
        /// </summary>
        public IPromise Unsubscribe(IFeedSubscriber subscriber)
        {
            Argument.IsNotNull(subscriber, "subscriber");

            return DetachSubscriberFromFeed(subscriber);
        }

        /// <summary>
        /// A subscriber that needs no subscribe is simply removed from the store. Any other
        /// subscriber is unsubscribed by sending an UnsubscribeCommand. HandleUnsubscribeResponse
        /// then updates the store.
        /// </summary>
        IPromise DetachSubscriberFromFeed(IFeedSubscriber subscriber)
        {
            return Deferred.StartWaitFor(() =>
                {
                    if (!subscriber.RequiresSubscribe)
                    {
                        lock (subStoreLock)
                        {
                            subscriptionStore.Remove(subscriber);
                        }
                        return Promise.Success;
                    }

                    // The command targets the subscriber's feed and its Category value.
                    var commandData = new UnsubscribeCommandData();
                    commandData.FeedID = subscriber.FeedId;
                    commandData.Categories = subscriber.Category;
                    var unsubscribeCommand = new UnsubscribeCommand(commandData,  (sender, eventArgs) =>
                        {
                            HandleUnsubscribeResponse((UnsubscribeCommand)sender, eventArgs.Response);
                        });

                    // A non-empty ID from Unsubscribe() becomes the command ID; with Guid.Empty
                    // the command keeps its own ID.
                    Guid id = subscriber.Unsubscribe();
                    if (id != Guid.Empty)
                    {
                        unsubscribeCommand.CommandID = id;
                    }

                    return SendFeedCommandDeferred(unsubscribeCommand);
                })
                .Catch((exc) =>
                    {
                        Log.Error("Unsubscribe failed: {0}", exc);
                        throw exc;
                    });
        }

        /// <summary>
        /// For each category the command carries, it finds the stored subscriber, then raises
        /// OnError and throws on an error status, or else disconnects it and removes it from the
        /// store. A category with no stored subscriber logs and stops the loop.
        /// </summary>
        void HandleUnsubscribeResponse(UnsubscribeCommand unsubscribeCommand, CommandResponse commandResponse)
        {
            Guid feedId = unsubscribeCommand.Data.FeedID;
            var exception = InterpretCommandErrorIfAny(commandResponse);

            // A command with no categories has nothing to look up, so the response is only logged.
            var categories = unsubscribeCommand.Categories;
            if (categories == null)
            {
                Log.Warn("No categories received in unsubscribe response: {0}", unsubscribeCommand);
                return;
            }

            foreach (var category in categories)
            {
                IFeedSubscriber subscriber;
                if (!subscriptionStore.TryGetSubscriber(feedId, category, out subscriber))
                {
                    Log.Error("Got a unsubscription response for a feed with ID {0} without a corresponding subscriber.", feedId);
                    return;
                }
    
                // The error is checked inside the loop, so only the first matching subscriber gets
                // OnError before the throw.
                if (exception != null)
                {
                    subscriber.OnError(commandResponse.StatusCode, commandResponse.ErrorCode);
                    throw exception;
                }

                subscriber.OnDisconnect();
                subscriptionStore.Remove(subscriber);
            }
        }

        /// <summary>
        /// Resolves once a usable socket exists, reusing the current one or waiting for a
        /// connection.
        /// </summary>
        public IPromise EnsureConnectedDeferred()
        {
            CheckDisposed();
            return GetOrCreateWebSocket().ToTypeless();
        }
       
        /// <summary>
        /// The connection attempt in progress; shared by concurrent callers and cleared when the
        /// attempt settles.
        /// </summary>
        private IPromise<IWebSocket> _connectWebSocketPromise = null;
        /// <summary>
        /// The attached socket, set only by AttachWebSocket and cleared only by DetachWebSocket.
        /// </summary>
        private IWebSocket feedServiceSocket = null;
        /// <summary>
        /// Already-resolved promise wrapping feedServiceSocket, returned while the socket can send.
        /// </summary>
        private IPromise<IWebSocket> cachedFeedServiceSocketPromise = null;

        /// <summary>
        /// Handlers for command and subscribe responses, keyed by command ID; guarded by locking
        /// the dictionary itself.
        /// </summary>
        private IDictionary<Guid, CommandResponseHandler> pendingResponseHandlers = new Dictionary<Guid, CommandResponseHandler>();
        /// <summary>
        /// Handlers for bulk-subscribe responses only, keyed the same way.
        /// </summary>
        private IDictionary<Guid, CommandResponseHandler> pendingBulkResponseHandlers = new Dictionary<Guid, CommandResponseHandler>();

        /// <summary>
        /// Reused by RequestHistoryDeferred to collect the get-events promises for one call.
        /// </summary>
        List<IPromise> getEventsPromises = new List<IPromise>();

        /// <summary>
        /// Returns the cached promise while the socket can send. Otherwise every caller shares one
        /// connection attempt, so only one new socket is opened at a time.
        /// </summary>
        IPromise<IWebSocket> GetOrCreateWebSocket()
        {
            CheckDisposed();
 
            // A socket that exists but cannot send is treated the same as having none.
            if (feedServiceSocket == null || !feedServiceSocket.CanSend)
            {
                // Only the first caller starts a connection; later callers get the same promise
                // until it settles.
                if(_connectWebSocketPromise == null)
                {
                    // The stale socket is detached first so its subscribers are disconnected and
                    // its handlers removed before the new socket is attached.
                    if (feedServiceSocket != null)
                    {
                        DetachWebSocket();
                    }
            
                    State.IsNull(feedServiceSocket, "Must not have a cached websocket");

                    // Retries start counting from now with attempt 0; on success the new socket is
                    // attached before the promise resolves.
                    _connectWebSocketPromise = CreateWebSocketDeferred(DateTime.Now, 0)
                        .Then((webSocket) =>
                        {
                            AttachWebSocket(webSocket);
                            return webSocket;
                        })
                        .Catch((exc) =>
                        {
                            Log.Error("Failed to attach websocket: {0}", exc);
                            throw exc;
                        })
                        .Always((webSocket, exception) =>
                            {
                                // Cleared on both success and failure, so the next call after a
                                // failure starts a fresh attempt.
                                _connectWebSocketPromise = null;
                            });
                }

                return _connectWebSocketPromise;
            }
            
            // Cached promise for the attached socket.
            return cachedFeedServiceSocketPromise;
        }

        /// <summary>
        /// Gets a session token, builds the player URL from it and connects. On failure it waits
        /// RetryPolicy.GetDelay and calls itself with a higher attempt number. With MaxRetries = 5,
        /// attempts 0 to 5 run, and the failure of attempt 5 raises FeedFailed and is rethrown.
        /// </summary>
        IPromise<IWebSocket> CreateWebSocketDeferred(DateTime initialRequestTime, int attemptNum)
        {
            Log.Trace("CreateWebSocketDeferred");

            return AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    var ripcordEnabled = RipcordModel.IsRipcordEnabledForCurrentEnvironment(FeedService.shortDataRipcordID);

                    Log.Debug("Short data enabled? {0}", ripcordEnabled);

                    // A leading "/" makes the relative URI replace the whole path of the service
                    // base URI, keeping its scheme and host.
                    string serviceUrl = String.Format("/v1/player/{0}?token={1}&short_data={2}", sessionToken.PlayerId, sessionToken.RawToken, ripcordEnabled);
                    Uri locationUri = new Uri(FeedServiceLocation, serviceUrl);        

                    return WebSocketFactory.CreateAndConnectDeferred(locationUri);
                })
                .CatchAndWaitFor<IWebSocket>((exc) =>
                {
                    Log.Error("Failed to create a websocket: {0}", exc);

                    // attemptNum is increased before GetDelay, so the first retry asks for the
                    // delay of attempt 1.
                    if (attemptNum < RetryPolicy.MaxRetries)
                    {
                        attemptNum++;
                        var delay = RetryPolicy.GetDelay(initialRequestTime, attemptNum);

                        Log.Warn("{0}/{1} retrying in {2}s...", attemptNum, RetryPolicy.MaxRetries, delay.TotalSeconds);

                        return Deferred
                            .Start(() => { }).Delay(delay)
                            .ThenWaitFor(() => CreateWebSocketDeferred(initialRequestTime, attemptNum));
                    }
                    else
                    {
                        OnFeedFailed(new FeedFailureEventArgs("WebSocketConnect", exc));
                        throw exc;
                    }
                });
        }

        /// <summary>
        /// Stores the new socket, hooks its events, then has the event broker and every stored
        /// subscriber subscribe again. Any error from a single subscriber's reattach is caught so
        /// the others are still attempted.
        /// </summary>
        void AttachWebSocket(IWebSocket webSocket)
        {
            State.IsNull(feedServiceSocket, "Must not have a cached websocket");

            feedServiceSocket = webSocket;
            // This completed promise is what GetOrCreateWebSocket hands out while the socket stays
            // usable.
            cachedFeedServiceSocketPromise = Promise<IWebSocket>.FromValue(feedServiceSocket);

            feedServiceSocket.OnClose += OnSocketClose;
            feedServiceSocket.OnError += OnSocketError;
            feedServiceSocket.OnMessage += OnSocketMessage;
            feedServiceSocket.OnPing += OnSocketPing;
           
            // Broker subscribers are reattached before those in subscriptionStore.
            eventBroker.ReconnectAllSubscribers();

            // Each stored subscriber sends its subscribe again and gets a new response handler.
            lock (subStoreLock)
            {
                foreach (var subscriber in subscriptionStore)
                {
                    try
                    {
                        AttachSubscriberToFeedDeferred(subscriber);
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }

            Log.Trace("Websocket created");
        }

        /// <summary>
        /// Does nothing when no socket is attached. Otherwise it disconnects broker subscribers and
        /// then stored subscribers, unhooks the socket events, disposes the socket and clears both
        /// cached socket fields. Stored subscribers stay in the store, so AttachWebSocket can
        /// subscribe them again.
        /// </summary>
        void DetachWebSocket()
        {
            if (feedServiceSocket == null)
            {
                return;
            }

            // Subscribers are told about the disconnect while the socket is still referenced.
            eventBroker.DisconnectAllSubscribers();

            lock (subStoreLock)
            {
                foreach (var sub in subscriptionStore)
                {
                    sub.OnDisconnect();
                }
            }

            feedServiceSocket.OnClose -= OnSocketClose;
            feedServiceSocket.OnError -= OnSocketError;
            feedServiceSocket.OnMessage -= OnSocketMessage;
            feedServiceSocket.OnPing -= OnSocketPing;

            // Events are unhooked before disposal so closing the socket does not call
            // OnSocketClose and start a reconnect.
            feedServiceSocket.SafeDispose();
            feedServiceSocket = null;
            cachedFeedServiceSocketPromise = null;
        }

        /// <summary>
        /// A close from the server or network starts a reconnect.
        /// </summary>
        void OnSocketClose(object sender, SocketCloseEventArgs args)
        {
            Log.Trace("OnSocketClose: {0}, {1}", args.Code, args.Reason);
          
            CheckDisposed();

            // The closed socket no longer reports CanSend, so this call detaches it and opens a
            // new one.
            GetOrCreateWebSocket();
        }

        /// <summary>
        /// Only reports the error through FeedFailed; reconnecting is left to OnSocketClose.
        /// </summary>
        void OnSocketError(object sender, SocketErrorEventArgs args)
        {
            Log.Error("OnSocketError: {0}, exc {1}", args.Message, args.Exception);
            OnFeedFailed(new FeedFailureEventArgs("WebSocketError", args.Exception));
        }

        /// <summary>
        /// Routes each text message in order: control messages to the broker, typed messages to
        /// command response handlers, then events by feed ID and category to the broker, to the
        /// matching stored subscriber, or to the feed's empty-category subscriber. Any exception is
        /// logged here and does not reach the socket.
        /// </summary>
        void OnSocketMessage(object sender, SocketMessageEventArgs args)
        {
            Log.Trace("OnSocketMessage: {0}, data {1}", args.MessageType, args.UTF8Data);

            try
            {
                // Binary frames are ignored; only text carries JSON.
                if (args.MessageType != SocketMessageEventArgs.MessageDataType.Text)
                {
                    Log.Trace("Received non-text message from feed service: {0}", args);
                    return;
                }

                var feedMessage = JObject.Parse(args.UTF8Data);

                // The broker gets the first chance at a message, before command-response parsing.
                if (eventBroker.TryHandleControlMessage(feedMessage))
                {
                    return;
                }
                
                // A message with a "type" field stops here even when no handler matched.
                if (TryParseCommandResponse(feedMessage))
                {
                    return;    
                }

                // Regular message, dispatch to subscribers.
                var feedId = (Guid)feedMessage["feed_id"];
                // A missing category becomes "", the key for subscribers that take every category
                // of the feed.
                var category = feedMessage.GetValueAsString("category", "");
                var channel = new Channel(feedId, category);

                if (eventBroker.TryHandleMessage(channel, feedMessage))
                {
                    return;
                }

                // Also turns a null into the empty string, matching the key used for generic
                // subscribers.
                if (string.IsNullOrEmpty(category))
                {
                    category = string.Empty;
                }

                IFeedSubscriber subscriber = null;
                // Exact match on feed ID and category is tried first.
                if (subscriptionStore.TryGetSubscriber(feedId, category, out subscriber))
                {
                    State.IsNotNull(subscriber, "Null subscriber registered");
                    subscriber.OnMessage(feedMessage, feedId, category);
                }
                else
                {
                    Log.Warn("Received unexpected feed message for feed {0} with category \"{1}\". Msg: {2}", feedId, category, args);

                    // Fallback: a message for category "chat" with no "chat" subscriber goes to
                    // the feed's "" subscriber, which receives string.Empty as the category.
                    if (!subscriptionStore.TryGetSubscriber(feedId, string.Empty, out subscriber)) 
                    {
                        Log.Error("No generic subscriber was registered, and we had no specific category subscriber, for feed {0} message {1}", feedId, args);
                    }
                    else
                    {
                        subscriber.OnMessage(feedMessage, feedId, string.Empty);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error("Failed to process message from feed service. Msg: {0} Exc: {1}", args, exc);
            }
        }

        /// <summary>
        /// Pings are only logged.
        /// </summary>
        void OnSocketPing(object sender, SocketMessageEventArgs args)
        {
            Log.Trace("OnSocketPing: {0}, data {1}", args.MessageType, args.UTF8Data);
        }
    }
}
