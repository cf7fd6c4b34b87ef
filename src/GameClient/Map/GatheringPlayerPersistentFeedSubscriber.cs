/*
 * Player-feed subscriber for the "gathering" category that keeps the last 50 events. It registers
 * a handler for GatherEvent only. Its history is fetched by count.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class GatheringPlayerPersistentFeedSubscriber : PlayerPersistentFeedSubscriber
    {
        public GatheringPlayerPersistentFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<GatheringPlayerPersistentFeedSubscriber>();
        }

        protected override int CachedEventCount
        {
            get { return 50; }
        }

        public override string Category
        {
            get { return "gathering"; }
        }

        protected override IPromise GetPreviousEventsDeferred()
        {
            return this.GetPreviousEventsByCountDeferred(this.CachedEventCount);
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<GatherEvent>();
        }
    }
}
