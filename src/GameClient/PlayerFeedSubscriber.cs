/*
 * Base for feeds scoped to one player: setting the player ID derives both the feed name and the
 * feed ID from it. Subscribe and Unsubscribe do no work beyond logging or returning an empty Guid.
 */
using System;
using GameClient;
using Turbine.Net.WebSockets;

namespace GameClient
{
    public abstract class PlayerFeedSubscriber : NamedFeedSubscriber
    {
        private static readonly string FeedNameFormat = "player:{0}";
        private Guid playerID = Guid.Empty;

        protected PlayerFeedSubscriber()
        {

        }

        public override bool RequiresSubscribe { get { return false; } }

        public Guid PlayerID
        {
            get { return playerID; }
            private set
            {
                playerID = value;
                // The name and ID are set together, so they cannot describe different players.
                this.FeedName = string.Format(FeedNameFormat, playerID);
                this.FeedId = PlayerID;
            }
        }

        public void SetPlayerID(Guid id)
        {
            this.PlayerID = id;
            log.Info("{0} feed changed to {1}", FeedName, playerID);
        }

        public override Guid Subscribe()
        {
            log.Info("{0} feed requested connection with Guid {1}", this.FeedName, System.Guid.Empty.ToString());

            return Guid.Empty;
        }

        public override Guid Unsubscribe()
        {
            return Guid.Empty;
        }
    }
}
