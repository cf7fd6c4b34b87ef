/*
 * Base for stored player feeds whose name tracks the player ID and whose subscribe and unsubscribe
 * requests go to the player info service with the subclass's category. SetPlayerID stores the ID
 * and rebuilds the name. Subscribe and Unsubscribe each create a new command ID, start the request
 * without waiting and return that ID at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using FeedServiceClient;
using GameShared.Map;
using PlayerInfoServiceClient;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    /// <summary>
    /// Base for stored player feeds, named "player:{guid}:persistent"; SetPlayerID must run first
    /// or the name uses Guid.Empty.
    /// </summary>
    public abstract class PlayerPersistentFeedSubscriber : NamedFeedSubscriber
    {
        private const string FeedNameFormat = "player:{0}:persistent";

        private Guid playerID = Guid.Empty;

        /// <summary>
        /// Leaves the player ID empty; PlayerPersistentFeed.Initialize sets it for each subscriber
        /// it owns.
        /// </summary>
        protected PlayerPersistentFeedSubscriber() : base()
        {
        }

        public Guid PlayerID
        {
            get { return playerID; }
            private set
            {
                playerID = value;
                // The feed name is rebuilt whenever the player ID changes.
                FeedName = string.Format(FeedNameFormat, playerID);
            }
        }

        public void SetPlayerID(Guid id)
        {
            PlayerID = id;
            log.Info("{0} feed changed to {1}", FeedName, playerID);
        }

        public override Guid Subscribe()
        {
            var cmdId = Guid.NewGuid();

            log.Info("{0} feed requested connection with Guid {1}", FeedName, cmdId.ToString());

            // The request carries only the command ID and the category, not the feed name or
            // player ID, and it is not awaited.
            ServiceProvider.Current.GetRequiredService<PlayerInfoService>()
                .SubscribeToPlayerFeedDeferred(cmdId, new List<string>(1) { this.Category })
                .Catch(ex =>
                {
                    log.Error("Failed To Subscribe to PlayerPersistentFeed! {0}", ex.Message);
                });

            // Returned before the deferred call completes; failures are logged and swallowed.
            return cmdId;
        }

        public override Guid Unsubscribe()
        {
            // Each call makes a new command ID, unrelated to the one Subscribe returned; errors
            // are logged and not rethrown.
            var cmdId = Guid.NewGuid();

            ServiceProvider.Current.GetRequiredService<PlayerInfoService>()
                .UnsubscribeFromPlayerFeedDeferred(cmdId, new List<string>(1) { this.Category })
                .Catch(ex =>
                {
                    log.Error("Failed to unsubscribe from PlayerPersistentFeed! {0}", ex.Message);
                });

            return cmdId;
        }
    }
}
