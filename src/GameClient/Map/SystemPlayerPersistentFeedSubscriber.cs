/*
 * Player-feed subscriber for the "system" category that keeps the last 20 events. It handles
 * kingdom-rename accepted and rejected events and new-player events. Its history is fetched by
 * count.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class SystemPlayerPersistentFeedSubscriber : PlayerPersistentFeedSubscriber
    {
        public SystemPlayerPersistentFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<SystemPlayerPersistentFeedSubscriber>();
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
            this.RegisterEventHandlerType<KingdomRenameAcceptedEvent>();
            this.RegisterEventHandlerType<KingdomRenameRejectedEvent>();
            this.RegisterEventHandlerType<NewPlayerEvent>();
        }
    }
}
