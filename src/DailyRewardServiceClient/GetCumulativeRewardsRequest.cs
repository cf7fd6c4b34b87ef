using Newtonsoft.Json;
using System;

namespace DailyRewardServiceClient
{
    /// <summary>
    /// A request from the server to supply the latest reward information.
    /// </summary>
    public class GetCumulativeRewardsRequest
    {
        /// <summary>
        /// The maximum # of rewards that can be fetched before or after the requested index at a single time.
        /// </summary>
        public const int MAX_REWARDS_REQUEST_SIZE = 16;

        /// <summary>
        /// Before and After are already clamped to at most 16. Negative values pass through
        /// unchanged.
        /// </summary>
        public Guid PlayerID { get; protected set; }
        public int Before { get; protected set; }
        public int After { get; protected set; }

        /// <summary>
        /// Create a new list rewards request object.
        /// </summary>
        /// <param name="playerID">The player for which to request rewards.</param>
        /// <param name="before">How far before current rewards index.</param>
        /// <param name="after">How far after current rewards index.</param>
        public GetCumulativeRewardsRequest(Guid playerID, int before, int after)
        {
            // Only the upper bound is enforced. For example, before=20 and after=5 become
            // before=16 and after=5.
            if (before > MAX_REWARDS_REQUEST_SIZE)
            {
                before = MAX_REWARDS_REQUEST_SIZE;
            }
            if (after > MAX_REWARDS_REQUEST_SIZE)
            {
                after = MAX_REWARDS_REQUEST_SIZE;
            }

            // Fields are assigned after clamping so that Path always reflects the clamped values.
            PlayerID = playerID;
            Before = before;
            After = after;
        }

        /// <summary>
        /// The path to the backend.
        /// </summary>
        public string Path { get { return string.Format("v1/player/{0}/cumulative?before={1}&after={2}", PlayerID, Before, After);} }
    }
}
