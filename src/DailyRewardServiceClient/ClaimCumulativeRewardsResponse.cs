/*
 * Holds the reply to a cumulative reward claim, read from JSON: when claims are next allowed and a
 * list of reward listings.
 */
using Newtonsoft.Json;
using ServiceClients.Shared;
using System;
using System.Collections.Generic;

namespace DailyRewardServiceClient
{
    public class ClaimCumulativeRewardsResponse
    {
        /// <summary>
        /// The cooldown on future claims.
        /// </summary>
        [JsonProperty("claim_cooldown")]
        public DateTime ClaimCooldown;

        [JsonProperty("rewards")]
        public List<RewardListing> Rewards;
    }
}
