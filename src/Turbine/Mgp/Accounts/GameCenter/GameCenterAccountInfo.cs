using Newtonsoft.Json;
using System;
using Turbine.Mgp.Accounts.GameCenter;

namespace Turbine.Mgp.Accounts.GameCenter
{
    /// <summary>
    /// Represents a GameCenter Account recovery information.
    /// </summary>
    public class GameCenterAccountInfo : AccountInfo
    {
        /// <summary>
        /// Gets the UserId assoaciated with the account.
        /// </summary>
        /// <value>The UserId.</value>
        [JsonProperty("user_id")]
        public String UserId { get; private set; }

        internal GameCenterAccountInfo(GameCenterAccountProvider gameCenterAccountProvider) : base(gameCenterAccountProvider) { }

        public override string ToString()
        {
            // Shows only the user id.
            return string.Format("GameCenter Account Info:\r\n  UserId: {0}", UserId);
        }
    }
}
