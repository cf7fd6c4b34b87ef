using Newtonsoft.Json;
using ServiceClients.Shared;
using System;
using System.Collections.Generic;

namespace DailyRewardServiceClient
{
    // {
    // 		"pos":3,
    // 		"offset":0,
    // 		"rewards":[
    // 			{"id":"a44ac782-6adb-493e-bcf5-556298da87ad","thumbnail_url":null,"title":"Test 3","description":"asdasdasd","items":[{"client_item_definition_id":27,"count":1}],"rarity":0},
    // 			{"id":"ce5fbfc8-bec1-4a24-8a13-28a6dbb9d16b","thumbnail_url":null,"title":"Test 2","description":"asdasdasd","items":[{"client_item_definition_id":27,"count":1}],"rarity":0},
    // 			{"id":"8849a089-8b44-4c1c-914e-a9191fdb48d3","thumbnail_url":null,"title":"Test 1","description":"asdasdasd","items":[{"client_item_definition_id":27,"count":1}],"rarity":0}
    // 		],
    // 		"claimable":false,
    // 		"claim_cooldown":"2016-01-30T18:19:12.057Z",
    // 		"claim_expiry":"2016-01-30T18:19:12.057Z"
    // 	}
    public class GetCumulativeRewardsResponse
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
        /// The offset of the beginning of the list rewards.
        /// </summary>
        [JsonProperty("offset")]
        public long Offset;

        /// <summary>
        /// The position in the list of rewards.
        /// </summary>
        [JsonProperty("pos")]
        public int Position;

        /// <summary>
        /// The window of listings around the current index. Offset is the index of the first
        /// listing in the list.
        /// </summary>
        [JsonProperty("rewards")]
        public List<RewardListing> Rewards;
    }
}
