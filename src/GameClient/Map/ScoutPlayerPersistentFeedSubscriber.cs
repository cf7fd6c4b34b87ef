/*
 * Player-feed subscriber for the "scouting" category that keeps the last 30 events. It registers
 * handlers for both scouting-target and scout-report events. Its history is fetched by count.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class ScoutPlayerPersistentFeedSubscriber : PlayerPersistentFeedSubscriber
    {
        public ScoutPlayerPersistentFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<ScoutPlayerPersistentFeedSubscriber>();
        }

        protected override int CachedEventCount
        {
            get { return 30; }
        }

        public override string Category
        {
            get { return "scouting"; }
        }

        protected override IPromise GetPreviousEventsDeferred()
        {
            return this.GetPreviousEventsByCountDeferred(this.CachedEventCount);
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<ScoutingTargetEvent>();
            this.RegisterEventHandlerType<ScoutReportEvent>();
        }
    }
}
