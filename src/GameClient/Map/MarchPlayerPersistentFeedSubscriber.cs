/*
 * Player-feed subscriber for the "march" category that handles MarchChanged events. It keeps the
 * base class's cached event count and history request.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class MarchPlayerPersistentFeedSubscriber : PlayerPersistentFeedSubscriber
    {
        public MarchPlayerPersistentFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<MarchPlayerPersistentFeedSubscriber>();
        }

        public override string Category
        {
            get { return "march"; }
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<MarchChanged>();
        }
    }
}
