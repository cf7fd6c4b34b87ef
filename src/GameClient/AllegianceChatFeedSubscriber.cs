/*
 * Subscribes the client to allegiance chat and splits incoming chat events between two rooms.
 * Events from the feed named after the player's own liege go to UpperRoomEventDispatcher, and
 * events from the feed named after the player's own ID go to LowerRoomEventDispatcher.
 * OnFirstConnectWithNameAndId learns each feed's ID and name, stores them in FeedIdToNameMapping
 * and fetches that feed's recent history. OnMessage looks the feed up in that map, so events from
 * a feed that has not been recorded yet are ignored. Live events are queued on the Unity task
 * scheduler rather than dispatched inside OnMessage.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Turbine.Logging;
using Turbine.Threading.Deferrable;
using FeedServiceClient;

using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.Threading.Tasks;
using GameClient.Allegiance;
using GameShared;
using AllegianceServiceClient;

namespace GameClient
{
    public class AllegianceChatFeedSubscriber : IMultiNamedFeedSubscriber
    {
        /// <summary>
        /// Number of past events requested per feed, both when a feed first connects and for every
        /// recorded feed in GetPreviousMessagesDeferred.
        /// </summary>
        const int MessagesToRequest = 50;

        private ILogger log;
        protected ITaskScheduler taskScheduler;
        /// <summary>
        /// Captures the text after a leading "liege:" up to the next colon or the end of the name.
        /// For a name of the form liege:{id}:rest, group 1 holds {id}; a name without the "liege:"
        /// prefix does not match.
        /// </summary>
        private static readonly Regex FeedEventNameRegex = new Regex(@"^liege\:([^\:]+)");

        public AllegianceChatFeedSubscriber()
        {
            this.log = LogManager.Current.GetLogger<AllegianceChatFeedSubscriber>();
            this.taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            // Both dispatchers register ChatEvent so that either room can decode chat events;
            // Dispose releases them together.
            this.UpperRoomEventDispatcher = new FeedEventDispatcher();
            this.UpperRoomEventDispatcher.RegisterEventType<ServiceClients.ChatEvent>();
            this.LowerRoomEventDispatcher = new FeedEventDispatcher();
            this.LowerRoomEventDispatcher.RegisterEventType<ServiceClients.ChatEvent>();
        }

        public FeedEventDispatcher UpperRoomEventDispatcher { get; private set; }
        public FeedEventDispatcher LowerRoomEventDispatcher { get; private set; }

        /// <summary>
        /// Yields the upper room first, then the lower room, on every enumeration.
        /// </summary>
        public IEnumerable<FeedEventDispatcher> Dispatchers
        {
            get
            {
                yield return UpperRoomEventDispatcher;
                yield return LowerRoomEventDispatcher;
            }
        }

        /// <summary>
        /// Filled only by OnFirstConnectWithNameAndId, and only for names the liege regex matches.
        /// It is read by OnMessage for routing and by GetPreviousMessagesDeferred to pick which
        /// feeds to re-fetch.
        /// </summary>
        private Dictionary<Guid, string> feedIdToNameMapping = new Dictionary<Guid, string>();
        public Dictionary<Guid, string> FeedIdToNameMapping
        {
            get { return feedIdToNameMapping; }
        }

        public Guid FeedId { get; set; }
        public string FeedName { get; set; }

        public bool RequiresSubscribe
        {
            get { return true; }
        }

        public bool RestrictLocation
        {
            get { return false; }
        }

        public IPromise GetPreviousMessagesDeferred()
        {
            var service = ServiceProvider.Current.GetRequiredService<FeedService>();

            int index = 0;

            // One slot per recorded feed; index advances in dictionary enumeration order, so every
            // slot is filled by the end of the loop.
            var promises = new IPromise[FeedIdToNameMapping.Count];

            foreach (var kvp in FeedIdToNameMapping)
            {
                promises[index++] = service.GetEventsByCountDeferred(this, kvp.Key, kvp.Value, MessagesToRequest);
            }

            // The returned promise combines every per-feed history request at once instead of
            // chaining them one after another.
            return Deferred.WhenAll(promises);
        }

        public string Category
        {
            get { return "chat"; }
        }

        public void OnConnect()
        {
            log.Info("{0} feed connected", FeedName);
        }

        public void OnDisconnect()
        {
            log.Info("{0} feed disconnected", FeedName);
        }

        public void OnMessage(JToken feedEvent, Guid feedId, string category)
        {
            string feedName;
            // A feed that never went through OnFirstConnectWithNameAndId has no name here, so its
            // events are dropped.
            if (!FeedIdToNameMapping.TryGetValue(feedId, out feedName))
            {
                return;
            }

            var match = FeedEventNameRegex.Match(feedName);
            // The stored name has already matched once, but it is checked again because the
            // captured group is needed below.
            if (!match.Success)
            {
                return;
            }

            // The Guid constructor throws if the captured text is not in a GUID format.
            var liegeId = new Guid(match.Groups[1].Value);

            FeedEventDispatcher eventDispatcher = null;

            // Routing compares the feed's liege ID first with the player's liege, then with the
            // player's own ID. A feed matching neither leaves eventDispatcher null and the event
            // is discarded.
            var myPlayer = AllegianceModel.Current.MyAllegiance;

            if (myPlayer.Bannermen != null && myPlayer.Bannermen.Liege != null && myPlayer.Bannermen.Liege.PlayerID == liegeId)
            {
                eventDispatcher = UpperRoomEventDispatcher;
            }
            else if (liegeId == myPlayer.PlayerID)
            {
                eventDispatcher = LowerRoomEventDispatcher;
            }

            if (eventDispatcher != null)
            {
                FeedEventData eventData = null;

                // The dispatcher is captured by the lambda, so the room chosen here is the one
                // used when the queued task runs.
                this.taskScheduler.QueueTask(() =>
                    {
                        eventDispatcher.DispatchEvent(this, feedEvent, out eventData);
                    });
            }
        }

        public void OnError(int statusCode, string errorCode)
        {
            log.Error("Allegiance Chat feed error: {0} {1}", statusCode, errorCode);
        }

        public Guid Subscribe()
        {
            var cmdId = Guid.NewGuid();

            // The command ID is returned at once without waiting for the service; a failed request
            // is only logged, and the caller still receives the ID.
            ServiceProvider.Current.GetRequiredService<AllegianceService>().ChatSubscribeDeferred(cmdId)
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to Allegiance Chat! {0}", ex.Message);
                });

            return cmdId;
        }

        public Guid Unsubscribe()
        {
            return Guid.Empty;
        }

        public void Dispose()
        {
            UpperRoomEventDispatcher.Dispose();
            LowerRoomEventDispatcher.Dispose();
        }

        public void OnFirstConnect()
        {
            log.Info("{0} On First Connect", FeedName);
        }

        public void OnFirstConnectWithNameAndId(string feedName, Guid feedId, string category)
        {
            var match = FeedEventNameRegex.Match(feedName);
            if (match.Success)
            {
                // The name is stored before the ownership checks, so OnMessage can route this feed
                // whichever branch below runs.
                FeedIdToNameMapping[feedId] = feedName;

                var feedLiegeId = new Guid(match.Groups[1].Value);

                // Check for it being your ID
                var localPlayer = AllegianceModel.Current.MyAllegiance;
                // The player's own feed is the lower room and needs no allegiance data, so its
                // history is fetched at once.
                if (localPlayer.PlayerID == feedLiegeId)
                {
                    ServiceProvider.Current.GetRequiredService<FeedService>().GetEventsByCountDeferred(this, feedId, feedName, MessagesToRequest);
                    return;
                }

                // Check for it being one of your liege ids
                if ((localPlayer.Bannermen == null) // Query allegiance for it if we don't have an allegiance
                || (localPlayer.Bannermen.Liege == null || localPlayer.Bannermen.Liege.PlayerID != feedLiegeId))
                {
                    // Otherwise the allegiance is reloaded before fetching history. When the
                    // liege already matches, history is fetched at once.
                    AllegianceModel.Current.GetMyAllegianceDeferred().Then(() =>
                        {
                            // This fetch runs after the reload whether or not the reloaded liege
                            // matches feedLiegeId.
                            ServiceProvider.Current.GetRequiredService<FeedService>().GetEventsByCountDeferred(this, feedId, feedName, MessagesToRequest);
                        });
                }
                else
                {
                    ServiceProvider.Current.GetRequiredService<FeedService>().GetEventsByCountDeferred(this, feedId, feedName, MessagesToRequest);
                }
            }
        }

        public void OnGetEvents()
        {
            // Both rooms are emptied together, including the room of a feed that is not being
            // re-fetched.
            ChatModel.Current.AllegianceChatLowerEntries.Clear();
            ChatModel.Current.AllegianceChatUpperEntries.Clear();
        }
    }
}
