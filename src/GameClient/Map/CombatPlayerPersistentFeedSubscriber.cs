/*
 * Player-feed subscriber for the "combat" category that keeps the last 50 events. It registers
 * handlers for both PvE and PvP combat events. Its history request asks for events by count rather
 * than by any other filter.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class CombatPlayerPersistentFeedSubscriber : PlayerPersistentFeedSubscriber
    {
        public CombatPlayerPersistentFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<CombatPlayerPersistentFeedSubscriber>();
        }

        protected override int CachedEventCount
        {
            get { return 50; }
        }

        public override string Category
        {
            get { return "combat"; }
        }

        protected override IPromise GetPreviousEventsDeferred()
        {
            return this.GetPreviousEventsByCountDeferred(this.CachedEventCount);
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<PvECombatEvent>();
            this.RegisterEventHandlerType<PvPCombatEvent>();
        }
    }
}
