/*
 * Player-feed subscriber for the "sop" category that keeps the last 50 events. It handles
 * seat-of-power title changes plus the seat-of-power PvE and PvP combat events. Its history is
 * fetched by count.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class SopPlayerPersistentFeedSubscriber : PlayerPersistentFeedSubscriber
    {
        public SopPlayerPersistentFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<SopPlayerPersistentFeedSubscriber>();
        }

        protected override int CachedEventCount
        {
            get { return 50; }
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
            this.RegisterEventHandlerType<SeatsOfPower.FeedEvents.SeatOfPowerTitleChanged>();
            this.RegisterEventHandlerType<SoPPvECombatEvent>();
            this.RegisterEventHandlerType<SoPPvPCombatEvent>();
        }
    }
}
