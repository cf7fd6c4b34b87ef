/*
 * Client for the "troop" REST service that trains, collects, speeds up, finishes and dismisses
 * troops and reads the player's troop list. Each public method waits for the account session
 * token, builds a request object and path from the token's PlayerId, and sends it with the raw
 * token. It expects an InventoryResponse back, with CatchCommonErrorsDefault attached to the
 * chain. The request classes use opt-in serialization, so their JsonProperty members form the
 * body, while unmarked private ids appear only in the URL built by GetPath. Every request carrying
 * a transaction_id gets a fresh Guid when it is constructed.
 */
using System;
using Newtonsoft.Json;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using static Turbine.Guard;
using ServiceClients;
using GameShared;

namespace TroopServiceClient 
{
    public class TroopService
    {
        public const string ServiceId = "troop";
        
        protected IAccountService AccountService { get; private set; }
        protected IRestClient RestClient { get; private set; }

        public TroopService(IAccountService accountService, IRestClient restClient) 
        {
            AccountService = accountService;
            RestClient = restClient;
        }

        protected IPromise<ISessionToken> GetSessionTokenDeferred() 
        {
            return AccountService.GetSessionTokenDeferred();
        }
        
        /// <summary>
        /// POST to the building's trainingSet collection. The request is built inside the
        /// continuation, so each call makes a new TrainTroopsRequest and therefore a new
        /// transaction_id.
        /// </summary>
        public IPromise<InventoryResponse> TrainTroopsDeferred(long buildingID, DataID troopDID, int amount, bool isInstant = false)
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");
                
                var request = new TrainTroopsRequest(troopDID, amount, isInstant);
                return this.RestClient.PostDeferred<InventoryResponse>(ServiceId, TrainTroopsRequest.GetPath(sessionToken.PlayerId, buildingID), request, null, sessionToken.RawToken);
            }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// PUT with an empty request object; the building and training set are identified only by
        /// the path.
        /// </summary>
        public IPromise<InventoryResponse> CollectTroopsDeferred(long buildingID, long trainingSetID)
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    
                    var request = new CollectTroopsRequest();
                    return this.RestClient.PutDeferred<InventoryResponse>(ServiceId, CollectTroopsRequest.GetPath(sessionToken.PlayerId, buildingID, trainingSetID), request, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// PATCH to speedupTarget/{trainingSetID}; the item definition id and amount go in the
        /// body.
        /// </summary>
        public IPromise<InventoryResponse> SpeedupDeferred(long trainingSetID, DataID speedupItemDID, int speedupItemAmount)
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new SpeedupRequest(sessionToken.PlayerId, trainingSetID, speedupItemDID, speedupItemAmount);
                    return this.RestClient.PatchDeferred<InventoryResponse>(ServiceId, request.GetPath(), request, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }       
        
        /// <summary>
        /// Both dismiss methods send the same PATCH to troop/{id}; this one leaves wounded false,
        /// while DismissWoundedDeferred passes true.
        /// </summary>
        public IPromise<InventoryResponse> DismissDeferred(DataID troopDef, int quantity)
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new DismissRequest(sessionToken.PlayerId, troopDef, quantity);
                    return this.RestClient.PatchDeferred<InventoryResponse>(ServiceId, request.GetPath(), request, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }    

        public IPromise<InventoryResponse> DismissWoundedDeferred(DataID troopDef, int quantity)
        {
            return this.GetSessionTokenDeferred()

                .ThenWaitFor(sessionToken =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new DismissRequest(sessionToken.PlayerId, troopDef, quantity, true);
                    return this.RestClient.PatchDeferred<InventoryResponse>(ServiceId, request.GetPath(), request, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }   
        
        /// <summary>
        /// Unlike the other calls, no request object is built; this is a GET of
        /// v1/player/{PlayerId}/troops.
        /// </summary>
        public IPromise<InventoryResponse> GetTroopsDeferred()
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");

                    return this.RestClient.GetDeferred<InventoryResponse>(ServiceId, string.Format("v1/player/{0}/troops", sessionToken.PlayerId), null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// PATCH to finishTarget/{trainingSetID}; goldAmount is sent under item_amount.
        /// </summary>
        public IPromise<InventoryResponse> FinishDeferred(long trainingSetID, long goldAmount)
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new FinishRequest(sessionToken.PlayerId, trainingSetID, goldAmount);
                    return this.RestClient.PatchDeferred<InventoryResponse>(ServiceId, request.GetPath(), request, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }
    }
    
    /// <summary>
    /// Marked OptIn with no JsonProperty members, so it serializes to an empty JSON object {}.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CollectTroopsRequest
    {
        /// <summary>
        /// For building 12 and training set 7 this gives
        /// v1/player/{playerId}/building/12/trainingSet/7.
        /// </summary>
        public static string GetPath(Guid playerId, long buildingID, long trainingSetID) 
        { 
            return string.Format("v1/player/{0}/building/{1}/trainingSet/{2}", playerId, buildingID, trainingSetID); 
        }

        public CollectTroopsRequest()
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DismissRequest 
    {
        /// <summary>
        /// These two are not marked with JsonProperty, so they appear only in the path returned by
        /// GetPath, never in the body.
        /// </summary>
        private Guid PlayerID { get; set; }
        private long TroopDef { get; set; }
        
        [JsonProperty("quantity")]
        private int Quantity { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }
        
        [JsonProperty("wounded")]
        private bool Wounded { get; set; }

        public DismissRequest(Guid playerID, DataID troopDef, int quantity, bool wounded = false)
        {
            this.PlayerID = playerID;
            this.TroopDef = troopDef.ID;
            // The count is negated before sending: dismissing 5 troops sends quantity -5, and a
            // negative argument becomes positive.
            this.Quantity = -quantity;
            // A new Guid per instance, so calling a dismiss method again sends a different
            // transaction_id.
            this.TransactionID = Guid.NewGuid();
            this.Wounded = wounded;
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/troop/{1}", this.PlayerID, this.TroopDef);
        }        
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class FinishRequest
    {
        /// <summary>
        /// Unmarked, so the player and training set ids reach the server only through GetPath.
        /// </summary>
        private Guid PlayerID { get; set; }
        private long TrainingSetID { get; set; }
        
        /// <summary>
        /// Serialized under item_amount, the same key SpeedupRequest uses for its item count.
        /// </summary>
        [JsonProperty("item_amount")]
        public long GoldAmount { get; protected set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

        public FinishRequest(Guid playerId, long trainingSetID, long goldAmount)
        {
            this.PlayerID = playerId;
            this.GoldAmount = goldAmount;
            this.TransactionID = Guid.NewGuid();
            this.TrainingSetID = trainingSetID;
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/finishTarget/{1}", PlayerID, TrainingSetID);
        }            
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SpeedupRequest
    {
        private Guid PlayerID { get; set; }
        /// <summary>
        /// Holds the training set id passed to the constructor; it fills the speedupTarget segment
        /// of the path.
        /// </summary>
        private long SpeedupTargetID { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }
        
        [JsonProperty("item_def")]
        public long ItemDefinition { get; protected set; }

        [JsonProperty("item_amount")]
        public int ItemAmount { get; protected set; }

        public SpeedupRequest(Guid playerID, long trainingSetID, GameShared.DataID itemDef, int itemAmount)
        {
            this.PlayerID = playerID;
            this.SpeedupTargetID = trainingSetID;
            // Only the numeric ID of the DataID is sent, as item_def.
            this.ItemDefinition = itemDef.ID;
            this.ItemAmount = itemAmount;
            this.TransactionID = Guid.NewGuid();
        }

        public string GetPath()
        {
            return string.Format("v1/player/{0}/speedupTarget/{1}", this.PlayerID, this.SpeedupTargetID);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TrainTroopsRequest
    {
        [JsonProperty("troop_def")]
        public long TroopDef { get; set; }

        /// <summary>
        /// Stored as long while the constructor takes an int, so every passed value fits unchanged.
        /// </summary>
        [JsonProperty("troop_amount")]
        public long Amount { get; set; }

        [JsonProperty("is_instant")]
        public bool IsInstant { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

        /// <summary>
        /// For building 12 this gives v1/player/{playerId}/building/12/trainingSet, the collection
        /// that TrainTroopsDeferred posts to.
        /// </summary>
        public static string GetPath(Guid playerId, long buildingId) 
        { 
            return string.Format("v1/player/{0}/building/{1}/trainingSet", playerId, buildingId); 
        }

        public TrainTroopsRequest(DataID troopDID, int amount, bool isInstant) 
        {
            // Only troopDID.ID goes into troop_def; the rest of the DataID is not sent.
            this.TroopDef = troopDID.ID;
            this.Amount = amount;
            this.IsInstant = isInstant;
            this.TransactionID = Guid.NewGuid();
        }
    }    
}
