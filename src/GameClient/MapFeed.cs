/*
 * Map feed that holds the node and march subscribers. Initialize subscribes to the player's
 * home-info update. On the first such update, each subscriber is told the player's current map ID,
 * and the handler then removes itself.
 */
using GameClient.Map;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// A class that subscribes to flavor events.
    /// </summary>
    public class MapFeed : Feed
    {
        public MapFeed()
        {
            // The log field assigned here is declared elsewhere, not in this class.
            log = ServiceProvider.Current.GetRequiredService<Turbine.Logging.ILogManager>().GetLogger<MapFeed>();

            AddSubscriber(new NodeMapFeedSubscriber());
            AddSubscriber(new MarchMapFeedSubscriber());
        }

        public override void Initialize()
        {
            PlayerModel playerModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();
            playerModel.HomeInfoUpdatedEvent += PlayerModel_HomeInfoUpdated;
        }

        private void PlayerModel_HomeInfoUpdated(object sender, System.EventArgs args)
        {
            foreach (MapFeedSubscriber subscriber in GetSubscribers())
            {
                // The map ID comes from PlayerModel.Current, while the event subscription uses the
                // instance from the service provider.
                subscriber.MapChanged(PlayerModel.Current.MapId);
            }
            PlayerModel playerModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();
            // Unsubscribing inside the handler makes it run once; later home-info updates do not
            // notify the subscribers again.
            playerModel.HomeInfoUpdatedEvent -= PlayerModel_HomeInfoUpdated;
        }
    }

}
