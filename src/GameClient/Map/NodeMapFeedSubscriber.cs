/*
 * Map-feed subscriber for the "node" category that handles NodeChanged events. The map ID, feed
 * name and map-service subscription come from MapFeedSubscriber.
 */
using Turbine.Logging;
using FeedServiceClient;
using GameShared.Map;
using MapServiceClient;

namespace GameClient.Map
{
    public class NodeMapFeedSubscriber : MapFeedSubscriber
    {
        public NodeMapFeedSubscriber() : base()
        {
            this.log = LogManager.Current.GetLogger<NodeMapFeedSubscriber>();
        }

        public override string Category
        {
            get { return "node"; }
        }

        protected override void RegisterEventHandlers()
        {
            this.RegisterEventHandlerType<NodeChanged>();
        }
    }
}
