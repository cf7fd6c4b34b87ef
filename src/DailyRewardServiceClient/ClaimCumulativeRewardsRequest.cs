using Newtonsoft.Json;
using System;

namespace DailyRewardServiceClient
{
    /// <summary>
    /// A request from the server to supply the latest reward information.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ClaimCumulativeRewardsRequest
    {
        /// <summary>
        /// Unused. The path reads the PlayerID property instead.
        /// </summary>
        private Guid playerId;
        /// <summary>
        /// The player ID for which to request rewards.
        /// </summary>
        public Guid PlayerID { get; protected set; }

        /// <summary>
        /// The position serialized for consumption.
        /// </summary>
        [JsonProperty("pos")]
        private int Position;

        /// <summary>
        /// Create a new list rewards request object.
        /// </summary>
        /// <param name="playerID">The player claiming the reward.</param>
        /// <param name="position">The position of the reward to claim.</param>
        public ClaimCumulativeRewardsRequest(Guid playerID, int position)
        {
            // The body is {"pos": position}. PlayerID is excluded from serialization by OptIn.
            Position = position;
            PlayerID = playerID;
        }

        /// <summary>
        /// The path to the backend.
        /// </summary>
        public string Path { get { return string.Format("v1/player/{0}/cumulative",PlayerID); } }
    }
}
