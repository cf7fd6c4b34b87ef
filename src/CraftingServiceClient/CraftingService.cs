/*
 * Client for the crafting service. Each call that reaches the server waits for a session token,
 * builds a request object from the token's player id, sends it with the raw token, and passes
 * failures through CatchCommonErrorsDefault. In the request classes, members marked JsonProperty
 * form the JSON body, while the player id and target ids stay unserialized and only shape the URL
 * returned by GetPath or Path. Every request with a transaction_id gets a fresh Guid when built,
 * and the service builds a new request per call. The only shared state is the stored collect
 * promise, which refuses overlapping collect calls.
 */
namespace CraftingServiceClient
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Turbine;
    using Turbine.Logging;
    using Turbine.Mgp.Accounts;
    using Turbine.Threading.Deferrable;
    using Turbine.WebUtils;
    using GameShared;
    using ServiceClients;

    
    /// <summary>
    /// OptIn means only the JsonProperty members form the body; playerID stays out of it and is
    /// used only by GetPath.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CraftItemRequest
    {
        [JsonProperty(PropertyName = "recipe_def")]
        public long Recipe { get; protected set; }

        [JsonProperty(PropertyName = "forge_building")]
        public long ForgeBuilding { get; protected set; }

        /// <summary>
        /// With DefaultValueHandling.Ignore, an Equipment of 0 leaves base_equipment out of the
        /// body entirely.
        /// </summary>
        [JsonProperty(PropertyName = "base_equipment", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long Equipment { get; protected set; }


        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }


        /// <summary>
        /// Initialized here so an empty materials map still serializes as an empty object.
        /// </summary>
        [JsonProperty("materials")]
        public Dictionary<long, int> Materials { get; protected set; } = new Dictionary<long, int>();


        private Guid playerID;

        /// <summary>
        /// The recipe and each material key are reduced to their numeric ID; two DataID keys
        /// sharing an ID make Dictionary.Add throw ArgumentException, and a null materials map
        /// throws when enumerated.
        /// </summary>
        public CraftItemRequest(Guid playerId, DataID didRecipe, long forgeBuilding, long equipment, Dictionary<DataID, int> materials)
        {
            playerID = playerId;

            this.Recipe = didRecipe.ID;
            this.ForgeBuilding = forgeBuilding;
            this.Equipment = equipment;

            // A new id per construction, so building two requests for the same craft gives two
            // distinct transaction ids.
            this.TransactionID = Guid.NewGuid();

            foreach(KeyValuePair<DataID, int> pair in materials)
            {
                this.Materials.Add(pair.Key.ID, pair.Value);
            }
        }


        /// <summary>
        /// Only the player id is in the path; recipe, forge, equipment and materials travel in the
        /// body.
        /// </summary>
        public string GetPath()
        {
            return string.Format("v1/player/{0}/equipment", playerID);
        }
    }


    /// <summary>
    /// Only item_id is serialized; PlayerID and Slot are public but used only by Path. An Item of 0
    /// is dropped by DefaultValueHandling.Ignore, so the body becomes an empty JSON object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EquipRequest
    {
        public Guid PlayerID { get; protected set; }
        public int Slot { get; protected set; }

        [JsonProperty(PropertyName = "item_id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long Item{ get; protected set; }


        public EquipRequest(Guid playerId, int slot, long item)
        {
            this.PlayerID = playerId;
            this.Slot = slot;
            this.Item = item;
        }

        public string Path
        {
            // For example, slot 3 gives v1/player/{player guid}/slot/3.
            get { return string.Format("v1/player/{0}/slot/{1}", PlayerID, Slot); }
        }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class FinishRequest
    {
        /// <summary>
        /// Private and without JsonProperty, so these never reach the body and exist only for
        /// GetPath.
        /// </summary>
        Guid PlayerID { get; set; }
        long EquipmentID { get; set; }


        /// <summary>
        /// The amount is sent under the key item_amount.
        /// </summary>
        [JsonProperty("item_amount")]
        public long GoldAmount { get; protected set; }


        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }


        public FinishRequest(Guid playerId, long equipmentID, long goldAmount)
        {
            this.PlayerID = playerId;
            this.GoldAmount = goldAmount;
            this.TransactionID = Guid.NewGuid();
            this.EquipmentID = equipmentID;
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/finishTarget/{1}", PlayerID, EquipmentID);
        }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class SpeedupRequest
    {
        Guid PlayerID { get; set; }
        /// <summary>
        /// The constructor's equipmentID is stored as the speedup target and used only in the path.
        /// </summary>
        long SpeedupTargetID { get; set; }


        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }


        [JsonProperty("item_def")]
        public long ItemDefinition { get; protected set; }


        [JsonProperty("item_amount")]
        public int ItemAmount { get; protected set; }


        public SpeedupRequest(Guid playerID, long equipmentID, DataID itemDef, int itemAmount)
        {
            this.PlayerID = playerID;
            this.SpeedupTargetID = equipmentID;
            // The item definition is reduced to its numeric ID for item_def.
            this.ItemDefinition = itemDef.ID;
            this.ItemAmount = itemAmount;

            this.TransactionID = Guid.NewGuid();
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/speedupTarget/{1}", PlayerID, SpeedupTargetID);
        }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class SynthesizeEquipmentRequest
    {
        Guid PlayerID { get; set; }
        /// <summary>
        /// Definition ID of the equipment being upgraded; it goes in the path, not the body.
        /// </summary>
        long EquipmentToUpgradeDef { get; set; }


        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }


        [JsonProperty("quality")]
        public int Quality { get; protected set; }


        /// <summary>
        /// Sent under the key equipment; an empty input list sends an empty array, a null one
        /// throws in the constructor loop.
        /// </summary>
        [JsonProperty("equipment")]
        public List<long> EquipmentToEat { get; protected set; } = new List<long>();


        public SynthesizeEquipmentRequest(Guid playerID, DataID didEquipmentToUpgrade, List<DataID> equipmentToEat, int requestedQuality)
        {
            this.PlayerID = playerID;
            this.EquipmentToUpgradeDef = didEquipmentToUpgrade.ID;

            foreach (DataID id in equipmentToEat)
            {
                this.EquipmentToEat.Add(id.ID);
            }

            this.Quality = requestedQuality;
            this.TransactionID = Guid.NewGuid();
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/equipment/{1}", PlayerID, EquipmentToUpgradeDef);
        }
    }


    /// <summary>
    /// The body holds requested_count, quality and transaction_id; the material definition ID
    /// appears only in the path.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SynthesizeRequest
    {
        Guid PlayerID { get; set; }
        long MaterialDef { get; set; }


        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }


        [JsonProperty("requested_count")]
        public int RequestedCount { get; protected set; }


        [JsonProperty("quality")]
        public int Quality { get; protected set; }


        public SynthesizeRequest(Guid playerID, DataID didMaterial, int requestedCount, int quality)
        {
            this.PlayerID = playerID;
            this.MaterialDef = didMaterial.ID;
            this.RequestedCount = requestedCount;
            this.Quality = quality;
            this.TransactionID = Guid.NewGuid();
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/material/{1}", PlayerID, MaterialDef);
        }
    }    

    
    public class CraftingService
    {
        public const string ServiceId = "crafting";
        protected ILogger Log { get; private set; }
        protected IAccountService AccountService { get; private set; }
        protected IRestClient RestClient { get; private set; }
        /// <summary>
        /// Last promise returned by CollectCraftedItemDeferred, kept so a new collect can be
        /// refused while it is still pending.
        /// </summary>
        private IPromise<InventoryResponse> craftingCollectPromise = null;

        /// <summary>
        /// logManager is used at once; accountService and restClient are only stored and first used
        /// when a call runs.
        /// </summary>
        public CraftingService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
        {
            this.Log = logManager.GetLogger<CraftingService>();
            this.AccountService = accountService;
            this.RestClient = restClient;
        }

        /// <summary>
        /// Every call goes through here, asking the account service again instead of holding a
        /// token in this class.
        /// </summary>
        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return this.AccountService.GetSessionTokenDeferred();
        }

        /// <summary>
        /// GET of the player's materials; the player id comes from the token, so the caller passes
        /// none.
        /// </summary>
        public IPromise<InventoryResponse> GetMaterialsDeferred()
        {
            // The null check runs inside the callback because the token exists only once the first
            // promise resolves.
            return GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        return RestClient.GetDeferred<InventoryResponse>(ServiceId, string.Format( "v1/player/{0}/materials",sessionToken.PlayerId), null, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// Same pattern as GetMaterialsDeferred, reading the paperdoll path.
        /// </summary>
        public IPromise<InventoryResponse> GetPaperDollDeferred()
        {
            return GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        return RestClient.GetDeferred<InventoryResponse>(ServiceId, string.Format( "v1/player/{0}/paperdoll",sessionToken.PlayerId), null, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// Unequipping is an equip with item 0; since item_id is omitted for 0, the POST to the
        /// slot path carries an empty object.
        /// </summary>
        public IPromise<InventoryResponse> UnEquipDeferred(int slot)
        {
            return this.EquipDeferred(slot, 0);
        }

        /// <summary>
        /// POST to v1/player/{id}/slot/{slot} with item_id in the body.
        /// </summary>
        public IPromise<InventoryResponse> EquipDeferred(int slot, long item)
        {
            return GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        EquipRequest data = new EquipRequest(sessionToken.PlayerId, slot, item);
                        return RestClient.PostDeferred<InventoryResponse>(ServiceId, data.Path, data, null, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// PATCH to the material path; the body carries the requested count and quality.
        /// </summary>
        public IPromise<InventoryResponse> SynthesizeDeferred(DataID didMaterial, int requestedCount, int requestedQuality)
        {
            return GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        SynthesizeRequest data = new SynthesizeRequest(sessionToken.PlayerId, didMaterial, requestedCount, requestedQuality);
                        return RestClient.PatchDeferred<InventoryResponse>(ServiceId, data.GetPath(), data, null, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// PATCH to the upgraded equipment's definition path, with the consumed equipment list in
        /// the body.
        /// </summary>
        public IPromise<InventoryResponse> SynthesizeEquipmentDeferred(DataID didEquipmentToUpgrade, List<DataID> equipmentToEat, int requestedQuality)
        {
            return GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        SynthesizeEquipmentRequest data = new SynthesizeEquipmentRequest(sessionToken.PlayerId, didEquipmentToUpgrade, equipmentToEat, requestedQuality);
                        return RestClient.PatchDeferred<InventoryResponse>(ServiceId, data.GetPath(),  data, null, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault();
        }

        /// <summary>
        /// POST to the player's equipment path with recipe, forge, optional base equipment and
        /// materials.
        /// </summary>
        public IPromise<InventoryResponse> CraftItemDeferred(DataID didRecipe, long forgeBuilding, long equipment, Dictionary<DataID, int> materials)
        {
            return GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                        CraftItemRequest data = new CraftItemRequest(sessionToken.PlayerId, didRecipe, forgeBuilding, equipment, materials);
                        return RestClient.PostDeferred<InventoryResponse>(ServiceId, data.GetPath(), data, null, sessionToken.RawToken);
                    })
                    .CatchCommonErrorsDefault();
        }


        public IPromise<InventoryResponse> CollectCraftedItemDeferred(long equipmentID)
        {
            // While a collect is in flight, every further collect fails at once whatever
            // equipmentID it names; no token is fetched and nothing is sent. Once the stored
            // promise is no longer pending, the next call goes through.
            if (this.craftingCollectPromise != null && this.craftingCollectPromise.IsPending)
            {
                return Promise<InventoryResponse>.FromException(new InvalidOperationException("collect request is pending, ignoring subsequent request"));
            }

            // The stored promise is the full chain including error handling, and it is also what
            // the caller receives, so IsPending reflects the whole request.
            this.craftingCollectPromise = GetSessionTokenDeferred().
                    ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                    {
                        Guard.Argument.IsNotNull(sessionToken, "sessionToken");

                        var endpoint = string.Format("v1/player/{0}/equipment/{1}", sessionToken.PlayerId, equipmentID);

                        // PUT with no body; the path alone names the equipment to collect.
                        return RestClient.PutDeferred<InventoryResponse>(ServiceId, endpoint, null, null, sessionToken.RawToken);
                    }).
                    CatchCommonErrorsDefault();
            return this.craftingCollectPromise;
        }

        /// <summary>
        /// PATCH to finishTarget/{equipmentID} with the amount and a new transaction id in the
        /// body.
        /// </summary>
        public IPromise<InventoryResponse> FinishDeferred(long equipmentID, long goldAmount)
        {
            return GetSessionTokenDeferred()
                .ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                {
                    Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    FinishRequest data = new FinishRequest(sessionToken.PlayerId, equipmentID, goldAmount);
                    return RestClient.PatchDeferred<InventoryResponse>(ServiceId, data.GetPath(), data, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }


        /// <summary>
        /// PATCH to speedupTarget/{equipmentID} with the item definition, amount and a new
        /// transaction id in the body.
        /// </summary>
        public IPromise<InventoryResponse> SpeedupDeferred(long equipmentID, DataID speedupItemDID, int speedupItemAmount)
        {
            return GetSessionTokenDeferred()
                .ThenWaitFor<ISessionToken, InventoryResponse>(sessionToken =>
                {
                    Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    SpeedupRequest data = new SpeedupRequest(sessionToken.PlayerId, equipmentID, speedupItemDID, speedupItemAmount);
                    return RestClient.PatchDeferred<InventoryResponse>(ServiceId, data.GetPath(), data, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }
    }
}
