/*
 * Map-feed subscriber for the "march" category that handles MarchChanged events. The map ID, feed
 * name and map-service subscription come from MapFeedSubscriber.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using MapServiceClient;

namespace GameClient.Map
{
    public class MarchMapFeedSubscriber : MapFeedSubscriber
    {
        public MarchMapFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<MarchMapFeedSubscriber>();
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
