/*
 * Groups the six per-player persistent subscribers: combat, gathering, seat of power, march,
 * system and scouting. On Initialize it reads the signed-in player's ID from the account service
 * and hands that ID to every subscriber. Each subscriber's feed is then tied to that player.
 */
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
    public class PlayerPersistentFeed : Feed
    {
        public PlayerPersistentFeed() : base()
        {
            this.log = LogManager.GetLogger<PlayerPersistentFeed>();

            this.AddSubscriber(new CombatPlayerPersistentFeedSubscriber());
            this.AddSubscriber(new GatheringPlayerPersistentFeedSubscriber());
            this.AddSubscriber(new SopPlayerPersistentFeedSubscriber());
            this.AddSubscriber(new MarchPlayerPersistentFeedSubscriber());
            this.AddSubscriber(new SystemPlayerPersistentFeedSubscriber());
            this.AddSubscriber(new ScoutPlayerPersistentFeedSubscriber());
        }

        public override void Initialize()
        {
            // PlayerId is read once and the same value is given to each subscriber below.
            var playerId = ServiceProvider.Current.GetRequiredService<IAccountService>().PlayerId.Value;

            foreach (var subscriber in this.GetSubscribers())
            {
                // Every subscriber added in the constructor derives from
                // PlayerPersistentFeedSubscriber, which this cast relies on.
                var playerFeedSubscriber = subscriber as PlayerPersistentFeedSubscriber;
                playerFeedSubscriber.SetPlayerID(playerId);
            }
        }
    }
}
