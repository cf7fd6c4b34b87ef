/*
 * Persistent map-feed subscriber for the "system" category that keeps the last 20 events. It
 * handles SystemEvent. It is one of the two subscribers that MapPersistentFeed creates.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using MapServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    class SystemMessageSubscriber : MapPersistentFeedSubscriber
    {
        public SystemMessageSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<SystemMessageSubscriber>();
        }

        protected override int CachedEventCount
        {
            get { return 20; }
        }

        public override string Category
        {
            get { return "system"; }
        }

        protected override IPromise GetPreviousEventsDeferred()
        {
            return this.GetPreviousEventsByCountDeferred(this.CachedEventCount);
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<SystemEvent>();
        }
    }
}
