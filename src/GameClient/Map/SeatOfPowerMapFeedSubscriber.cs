/*
 * Persistent map-feed subscriber for the "sop" category that keeps the last 30 events. It handles
 * seat-of-power owner changes. Its feed name and subscription come from
 * MapPersistentFeedSubscriber.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using MapServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class SeatOfPowerMapFeedSubscriber : MapPersistentFeedSubscriber
    {
        public SeatOfPowerMapFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<SeatOfPowerMapFeedSubscriber>();
        }

        protected override int CachedEventCount
        {
            get { return 30; }
        }

        public override string Category
        {
            get { return "sop"; }
        }

        protected override IPromise GetPreviousEventsDeferred()
        {
            return this.GetPreviousEventsByCountDeferred(this.CachedEventCount);
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<SeatsOfPower.FeedEvents.SeatOfPowerOwnerChanged>();
        }
    }
}
