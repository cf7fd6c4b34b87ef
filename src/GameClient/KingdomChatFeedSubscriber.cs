/*
 * Subscribes the client to the kingdom chat feed of one map and forwards every chat event to a
 * single dispatcher. The feed name is derived from the map ID each time MapID is set. On first
 * connection it requests the last 25 events. OnGetEvents clears all chat entries, and each live
 * event is queued on the Unity task scheduler for dispatch.
 */
using System;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using MapServiceClient;
using FeedServiceClient;
using ServiceClients;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.Threading.Tasks;

using ChatServiceClient;
using GameClient.Map;

namespace GameClient
{
    class KingdomChatFeedSubscriber : INamedFeedSubscriber
    {
        const int MessagesToRequest = 25;

        /// <summary>
        /// Setting MapID to 7, for example, gives the feed name "map:7:persistent".
        /// </summary>
        private const string FeedNameFormat = "map:{0}:persistent";

        private ILogger log;
        protected ITaskScheduler taskScheduler;

        private long mapID;

        public KingdomChatFeedSubscriber(long mapID)
        {
            // MapID is assigned through its setter so that FeedName is set before the feed is
            // used.
            this.MapID = mapID;

            this.log = LogManager.Current.GetLogger<KingdomChatFeedSubscriber>();
            this.taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            this.EventDispatcher = new FeedEventDispatcher();
            this.EventDispatcher.RegisterEventType<ChatEvent>();
        }

        public long MapID
        {
            get { return this.mapID; }
            set
            {
                mapID = value;
                // FeedName is reassigned on every set, keeping it in step with the current map ID.
                FeedName = string.Format(FeedNameFormat, mapID);
            }
        }

        public FeedEventDispatcher EventDispatcher { get; private set; }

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
            // Asks the feed service for the last 25 events of this subscriber's own feed.
            return ServiceProvider.Current.GetRequiredService<FeedService>().GetEventsByCountDeferred(this, MessagesToRequest);
        }

        public string Category
        {
            get { return "chat"; }
        }

        public void OnFirstConnect()
        {
            log.Info("{0} first connection", this.FeedName);
            // History is requested here without waiting; the returned promise is not kept.
            this.GetPreviousMessagesDeferred();
        }

        public void OnConnect()
        {
            log.Info("{0} feed connected", this.FeedName);
        }

        public void OnDisconnect()
        {
            log.Info("{0} feed disconnected", this.FeedName);
        }

        public void OnMessage(JToken feedEvent, Guid feedId, string category)
        {
            FeedEventData eventData = null;

            // Unlike the allegiance subscriber, every incoming event is dispatched without
            // filtering by feed ID.
            this.taskScheduler.QueueTask(() =>
            {
                this.EventDispatcher.DispatchEvent(this, feedEvent, out eventData);
            });
        }

        public void OnError(int statusCode, string errorCode)
        {
            log.Error("Chat feed error: {0} {1}", statusCode, errorCode);
        }

        public void OnGetEvents()
        {
            // Clears the whole chat model rather than a single channel.
            ChatModel.Current.ClearChatEntries();
        }

        public Guid Subscribe()
        {
            var cmdId = Guid.NewGuid();

            // The subscribe request is sent without waiting; its command ID is returned
            // immediately and a failure is only logged.
            ServiceProvider.Current.GetRequiredService<ChatService>().KingdomChatSubscribeDeferred(cmdId)
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to Kingdom Chat! {0}", ex.Message);
                });

            return cmdId;
        }

        public Guid Unsubscribe()
        {
            return Guid.Empty;
        }

        public void Dispose()
        {
            EventDispatcher.Dispose();
        }
    }
}
