using Newtonsoft.Json;
using System;

namespace DailyRewardServiceClient
{
    /// <summary>
    /// A request from the server to supply the latest reward information.
    /// </summary>
    public class GetConsecutiveRewardsRequest
    {
        /// <summary>
        /// This is used only to build the path. The GET is sent with no body.
        /// </summary>
        public Guid PlayerID { get; protected set; }

        /// <summary>
        /// Create a new list rewards request object.
        /// </summary>
        /// <param name="playerID">The player for which to request rewards.</param>
        public GetConsecutiveRewardsRequest(Guid playerID)
        {
            // The Guid formats in the default hyphenated form inside the path.
            PlayerID = playerID;
        }

        /// <summary>
        /// The path to the backend.
        /// </summary>
        public string Path { get { return string.Format("v1/player/{0}/consecutive",PlayerID); } }
    }
}
