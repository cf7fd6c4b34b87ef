/*
 * Builds the JSON body for buying a catalog item. The constructor copies the amount, the use flag
 * and the expected cost, and stamps a new transaction id. The static GetPath forms the per-player
 * URL, because the player id is not part of the body.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace InGameStoreServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PurchaseRequest
    {
        [JsonProperty("item_amount")]
        public long Amount
        {
            get;
            set;
        }
        [JsonProperty("catalog_def")]
        public long CatalogItem
        {
            get;
            set;
        }
        [JsonProperty("use")]
        public bool Use
        {
            get;
            set;
        }
        [JsonProperty("paid")]
        public Dictionary<long, long> ExpectedCost
        {
            get;
            set;
        }

        [JsonProperty("transaction_id")]
        public Guid TransactionID
        {
            get;
            protected set;
        }

        public static string GetPath(Guid playerId)
        {

            return string.Format("v1/player/{0}/item", playerId);
        }

        public PurchaseRequest(GameShared.DataID catalogItem, int amount, Dictionary<GameShared.DataID, long> expectedCost, bool use)
        {
            CatalogItem = (long)catalogItem;
            Amount = amount;
            Use = use;
            // Costs are re-keyed by DataID.ID. If two keys share an ID, one value overwrites the
            // other, and a null expectedCost throws at Count.
            ExpectedCost = new Dictionary<long, long>(expectedCost.Count);
            foreach(KeyValuePair<GameShared.DataID,long> cost in expectedCost)
            {
                ExpectedCost[cost.Key.ID] = cost.Value;
            }
            TransactionID = Guid.NewGuid();
        }

    }
}
