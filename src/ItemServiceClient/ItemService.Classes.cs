/*
 * Defines the JSON bodies and responses for the item service's REST calls. Each class is opt-in
 * serialized, so only members tagged JsonProperty go on the wire. Player, march, box and item ids
 * go into the URL instead, through a static GetPath or a Path property. Most request constructors
 * stamp a fresh random transaction id, and those taking an amount negate it before it is sent.
 * Response classes pair an inventory result with the result of the action the item triggered: a
 * march, a fulfillment, stamina or a teleport.
 */
using System;
using GameShared;
using MarchServiceClient;
using FulfillServiceClient;
using Newtonsoft.Json;
using StaminaServiceClient;
using Turbine.Json;

namespace ItemServiceClient
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AdminModifyItemRequest
    {
        [JsonProperty("item_amount")]
        public long Amount { get; set; }
        [JsonProperty("item_def")]
        public long ItemDef { get; set; }
        /// <summary>
        /// Ignored at its default, so a level of 0 leaves item_level out of the body entirely.
        /// </summary>
        [JsonProperty("item_level", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ItemLevel { get; set; }
        
        public static string GetPath(Guid playerId)
        {
            // The player Guid is formatted in its default hyphenated form inside the admin route.
            return string.Format("v1/cs/owner/{0}/item", playerId);
        }

        public AdminModifyItemRequest(GameShared.DataID item, long amount, int level)
        {
            this.Amount = amount;
            this.ItemDef = item.ID;
            this.ItemLevel = level;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class BuffItemRequest
    {
        /// <summary>
        /// Not tagged, so it is never serialized; it only feeds Path.
        /// </summary>
        public Guid PlayerID { get; set; }
        [JsonProperty("item_amount")]
        public long Amount { get; set; }
        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }
        [JsonProperty("item_def")]
        public long ItemDef { get; set; }

        public string Path
        {
            get
            {
                return string.Format("v1/player/{0}/buff", PlayerID);
            }
        }

        public BuffItemRequest(Guid playerID, GameShared.DataID itemDef, long amount)
        {
            // The sign is flipped: asking for 2 sends item_amount -2, while a negative input would
            // send a positive value.
            Amount = -amount;
            // Each constructed request gets its own Guid, so re-posting the same instance repeats
            // its transaction_id while a new instance does not.
            TransactionID = Guid.NewGuid();
            PlayerID = playerID;
            ItemDef = (long)itemDef;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RecallRequest
    {
        /// <summary>
        /// PlayerID and MarchID are untagged and reach the server only through Path. PlayerID
        /// starts as Guid.Empty and must be set before Path is read.
        /// </summary>
        public Guid PlayerID { get; set; } 

        public long MarchID { get; set; } 

        public string Path
        {
            get
            {
                return string.Format("v1/player/{0}/march/{1}/recall", PlayerID, MarchID);
            }
        }
        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }
        /// <summary>
        /// With Ignore, an ItemDef of 0 and a UseGold of false are dropped from the body rather
        /// than sent.
        /// </summary>
        [JsonProperty("item_def", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long ItemDef { get; set; }
        [JsonProperty("use_gold", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool UseGold { get; set; }

        public RecallRequest(long marchID)
        {
            this.MarchID = marchID;
            this.TransactionID = System.Guid.NewGuid(); 
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RewardItemRequest
    {
        [JsonProperty("item_amount")]
        public long Amount { get; set; }
        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

        /// <summary>
        /// Example: GetPath(id, 42) yields v1/player/{id}/box/42, so the box goes in the URL and
        /// only amount and transaction id go in the body.
        /// </summary>
        public static string GetPath(Guid playerId, long boxID)
        {
            return string.Format("v1/player/{0}/box/{1}", playerId, boxID);
        }

        public RewardItemRequest(long amount)
        {
            // Same negation as the other spending requests: an amount of 5 is sent as -5.
            Amount = -amount;
            TransactionID = Guid.NewGuid();
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class StaminaItemRequest
    {
        public Guid PlayerID { get; set; }
        [JsonProperty("item_amount")]
        public long Amount { get; set; }
        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }
        [JsonProperty("stamina_item_def")]
        public long StaminaItemDef { get; set; }

        public string Path
        {
            get
            {
                return string.Format("v1/player/{0}/stamina", PlayerID);
            }
        }

        public StaminaItemRequest(Guid playerID, GameShared.DataID staminaItemDef, long amount)
        {
            Amount = -amount;
            TransactionID = Guid.NewGuid();
            PlayerID = playerID;
            // Sends the DataID's numeric ID under the stamina_item_def key, not under item_def.
            StaminaItemDef = staminaItemDef.ID;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TeleportPoint
    {
        /// <summary>
        /// Coordinates are shorts, so only values from -32768 to 32767 can be carried, in both
        /// requests and responses.
        /// </summary>
        [JsonProperty("x")]
        public short X { get; set; }
        [JsonProperty("y")]
        public short Y { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TeleportRequest
    {
        public Guid PlayerID { get; set; }

        public string Path
        {
            get
            {
                return string.Format("v1/player/{0}/home", PlayerID);
            }
        }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }
        /// <summary>
        /// ItemDef, CatalogDef and Location are dropped when 0 or null, so the body carries only
        /// what the caller set. map_id has no Ignore and is always sent, even as 0.
        /// </summary>
        [JsonProperty("item_def", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long ItemDef { get; set; }
        [JsonProperty("catalog_def", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long CatalogDef { get; set; }
        [JsonProperty("location", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TeleportPoint Location { get; set; }
        [JsonProperty("map_id")]
        public long MapID { get; set; }

        public TeleportRequest(long mapID)
        {
            this.MapID = mapID;
            this.TransactionID = Guid.NewGuid();
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class UseItemRequest
    {
        /// <summary>
        /// Example: UseItemRequest(1) serializes item_amount as -1 along with a new transaction_id;
        /// the item id goes only in the path.
        /// </summary>
        [JsonProperty("item_amount")]
        public long Amount { get; set; }
        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

        public static string GetPath(Guid playerId, long itemId)
        {
            return string.Format("v1/player/{0}/item/{1}", playerId, itemId);
        }

        public UseItemRequest(long amount)
        {
            Amount = -amount;
            TransactionID = Guid.NewGuid();
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ItemRecallResponse
    {
        /// <summary>
        /// If the server omits either key, the matching property stays null instead of failing
        /// deserialization.
        /// </summary>
        [JsonProperty("inventory_response")]
        public InventoryResponse InventoryResult { get; set; }
        [JsonProperty("march_response")]
        public GetMarchResponse MarchResponse { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ItemRewardResponse
    {
        /// <summary>
        /// Combined result: the inventory part and the fulfillment part are read from one response
        /// object.
        /// </summary>
        [JsonProperty("inventory_response")]
        public InventoryResponse InventoryResult { get; set; }
        [JsonProperty("fulfill_response")]
        public FulfillResponse FulfillResult { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ItemStaminaResponse
    {
        [JsonProperty("inventory_response")]
        public InventoryResponse InventoryResult { get; set; }
        [JsonProperty("stamina_response")]
        public StaminaResponse StaminaResult { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ItemTeleportResponse
    {
        [JsonProperty("inventory_response")]
        public InventoryResponse InventoryResult { get; set; }
        [JsonProperty("teleport_response")]
        public TeleportResponse TeleportResult { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TeleportResponse
    {
        /// <summary>
        /// Reuses TeleportPoint, so the reported location is limited to the same short range as the
        /// request.
        /// </summary>
        [JsonProperty("location")]
        public TeleportPoint Location { get; set; }
        [JsonProperty("node_id")]
        public long NodeID { get; set; }
    }
}
