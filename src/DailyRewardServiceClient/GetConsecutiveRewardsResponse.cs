using Newtonsoft.Json;
using ServiceClients.Shared;
using System;
using System.Collections.Generic;

namespace DailyRewardServiceClient
{
    // {
    // 		"claim_cooldown":"2016-01-30T18:32:55.804Z",
    // 		"claim_expiry":"2016-01-30T18:32:55.804Z",
    // 		"claimable":true,
    // 		"pos":3,
    // 		"rewards":[{"id":"a44ac782-6adb-493e-bcf5-556298da87ad","thumbnail_url":null,"title":"Test 3","description":"asdasdasd","items":[{"client_item_definition_id":27,"count":1}],"rarity":0}]
    // 	}
    public class GetConsecutiveRewardsResponse
    {
        /// <summary>
        /// The cooldown on future claims.
        /// </summary>
        [JsonProperty("claim_cooldown")]
        public DateTime ClaimCooldown;

        /// <summary>
        /// The expiry of the current claim.
        /// </summary>
        [JsonProperty("claim_expiry")]
        public DateTime ClaimExpiry;

        /// <summary>
        /// Does if have anything to claim?
        /// </summary>
        [JsonProperty("claimable")]
        public bool Claimable;

        /// <summary>
        /// The position in the list of rewards.
        /// </summary>
        [JsonProperty("pos")]
        public int Position;

        /// <summary>
        /// The list of reward listings, as in the sample above. Position gives the player's place
        /// in the reward sequence.
        /// </summary>
        [JsonProperty("rewards")]
        public List<RewardListing> Rewards;
    }
}
