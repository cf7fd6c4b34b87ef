/*
 * Holds the two persistent map-feed subscribers, for system messages and seat-of-power changes,
 * and gives them the player's map ID. If the map ID is already known at Initialize, it is applied
 * at once. Otherwise the feed waits for the player's home info to arrive, applies it, and then
 * stops listening.
 */
using System;
using Turbine.Threading.Deferrable;
using GameShared;
using GameClient.Map;
using PlayerInfoServiceClient;
using FeedServiceClient;
using GameShared.Map;
using UnityEngine;
using ChatServiceClient;
using MapServiceClient;
using ItemServiceClient;
using Turbine.Mgp.Accounts;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    public class MapPersistentFeed : Feed
    {
        public MapPersistentFeed() : base()
        {
            this.log = ServiceProvider.Current.GetRequiredService<ILogManager>().GetLogger<MapPersistentFeed>();
            // Both subscribers added here derive from MapPersistentFeedSubscriber, which the loop
            // in PlayerModel_HomeInfoUpdated relies on.
            this.AddSubscriber(new SystemMessageSubscriber());
            this.AddSubscriber(new SeatOfPowerMapFeedSubscriber());
        }

        public override void Initialize()
        {
            // A map ID above zero is treated as known; zero or less waits for the home-info event
            // instead.
            if (PlayerModel.Current.MapId > 0)
            {
                PlayerModel_HomeInfoUpdated(null, null);
            }
            else
            {
                PlayerModel.Current.HomeInfoUpdatedEvent += PlayerModel_HomeInfoUpdated;
            }
        }

        public void PlayerModel_HomeInfoUpdated(object sender, EventArgs args)
        {
            foreach (var subscriber in this.GetSubscribers())
            {
                var mapFeedSubscriber = subscriber as MapPersistentFeedSubscriber;
                mapFeedSubscriber.MapChanged(PlayerModel.Current.MapId);
            }

            // The handler removes itself so that the map ID is applied once.
            PlayerModel.Current.HomeInfoUpdatedEvent -= PlayerModel_HomeInfoUpdated;
        }
    }
}
