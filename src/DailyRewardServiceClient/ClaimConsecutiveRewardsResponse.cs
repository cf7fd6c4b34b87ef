using Newtonsoft.Json;
using ServiceClients.Shared;
using System;

namespace DailyRewardServiceClient
{
    /// <summary>
    /// THe response object from the Daily Rewards Service
    /// </summary>
    public class ClaimConsecutiveRewardsResponse
    {
        /// <summary>
        /// The cooldown on future claims.
        /// </summary>
        [JsonProperty("claim_cooldown")]
        public DateTime ClaimCooldown;

        /// <summary>
        /// A single listing, while the cumulative claim and the fetch responses return lists.
        /// Deserializing a JSON array here would fail.
        /// </summary>
        [JsonProperty("rewards")]
        public RewardListing Rewards;
    }
}
