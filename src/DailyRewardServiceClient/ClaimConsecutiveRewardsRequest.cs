using Newtonsoft.Json;
using System;

namespace DailyRewardServiceClient
{
    /// <summary>
    /// A request from the server to supply the latest reward information.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ClaimConsecutiveRewardsRequest
    {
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
        /// <param name="playerID"></param>
        /// <param name="position"></param>
        public ClaimConsecutiveRewardsRequest(Guid playerID, int position)
        {
            // Only Position is serialized, because of OptIn. PlayerID goes in the path, not the
            // body.
            Position = position;
            PlayerID = playerID;
        }

        /// <summary>
        /// The path to the backend.
        /// </summary>
        public string Path { get { return string.Format("v1/player/{0}/consecutive", PlayerID); } }
    }
}
