/*
 * Client for the "building" REST service: it places, upgrades, speeds up, finishes, cancels and
 * demolishes the player's buildings, and lists them. Each public call waits for the account
 * session token and puts the token's player id into the URL, usually through a request object's
 * GetPath. It then sends the request with the raw token through RestClient and resolves with an
 * InventoryResponse. Create uses POST, upgrade, speedup and finish use PATCH, listing uses GET,
 * and cancel and demolish use DELETE, with failures passing through CatchCommonErrorsDefault. Each
 * request object gets a fresh transaction id when it is built.
 */
using System;
using System.Net.Sockets;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using Newtonsoft.Json;
using ServiceClients;
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine;
using Turbine.Threading;

namespace BuildingServiceClient
{
public class BuildingService
{
    /// <summary>
    /// Service key passed as the first argument of every RestClient call in this class.
    /// </summary>
    public const string ServiceId = "building";

    protected IAccountService AccountService { get; private set; }
    protected IRestClient RestClient { get; private set; }

    public BuildingService(IAccountService accountService, IRestClient restClient)
    {
        AccountService = accountService;
        RestClient = restClient;
    }

    protected IPromise<ISessionToken> GetSessionTokenDeferred()
    {
        return AccountService.GetSessionTokenDeferred();
    }

    /// <summary>
    /// POSTs a CreateRequest to v1/player/{playerId}/building. With the default expectedGoldCost of
    /// 0, the gold_amount key is left out of the body.
    /// </summary>
    public IPromise<InventoryResponse> CreateDeferred(DataID buildingDID, int slot, bool isInstant = false, Int64 expectedGoldCost = 0)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
                // Rejects a null token before PlayerId and RawToken are read; every other method
                // here repeats this guard.
                Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                var request = new CreateRequest(
                    sessionToken.PlayerId,
                    buildingDID,
                    slot,
                    isInstant,
                    expectedGoldCost);

                return RestClient
                    .PostDeferred<InventoryResponse>(
                        ServiceId,
                        request.GetPath(),
                        request,
                        null,
                        sessionToken.RawToken,
                        null);
            })
            .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// Sends the same request as CreateDeferred, and only the isInstant default differs. Passing
    /// false here sends exactly what CreateDeferred sends by default.
    /// </summary>
    public IPromise<InventoryResponse> CreateInstantDeferred(DataID buildingDID, int slot, bool isInstant = true, Int64 expectedGoldCost = 0)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
                Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                var request = new CreateRequest(
                    sessionToken.PlayerId,
                    buildingDID,
                    slot,
                    isInstant,
                    expectedGoldCost);

                return RestClient
                    .PostDeferred<InventoryResponse>(
                        ServiceId,
                        request.GetPath(),
                        request,
                        null,
                        sessionToken.RawToken,
                        null);
            })
            .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// PATCHes an UpgradeRequest to v1/player/{playerId}/building/{buildingID}, the same path
    /// DemolishDeferred sends DELETE to, so the HTTP verb decides the action.
    /// </summary>
    public IPromise<InventoryResponse> UpgradeDeferred(Int64 buildingID, bool isInstant = false, Int64 expectedGoldCost = 0)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
                Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                var request = new UpgradeRequest(
                    sessionToken.PlayerId,
                    buildingID,
                    isInstant,
                    expectedGoldCost);

                return RestClient
                    .PatchDeferred<InventoryResponse>(
                        ServiceId,
                        request.GetPath(),
                        request,
                        null,
                        sessionToken.RawToken,
                        null);
            })
            .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// PATCHes to v1/player/{playerId}/speedupTarget/{buildingID} with the item and count in the
    /// body. For example, an item DataID whose ID is 7 with speedupItemAmount 3 becomes item_def 7
    /// and item_amount 3.
    /// </summary>
    public IPromise<InventoryResponse> SpeedupDeferred(long buildingID, DataID speedupItemDID, int speedupItemAmount)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
                Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                var request = new SpeedupRequest(
                    sessionToken.PlayerId,
                    buildingID,
                    speedupItemDID,
                    speedupItemAmount);

                return RestClient
                    .PatchDeferred<InventoryResponse>(
                        ServiceId,
                        request.GetPath(),
                        request,
                        null,
                        sessionToken.RawToken,
                        null);
            })
            .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// GETs v1/player/{playerId}/buildings, the plural form, unlike the singular building path used
    /// by the calls that change state.
    /// </summary>
    public IPromise<InventoryResponse> GetBuildingsDeferred()
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
                Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                string apiText = String.Format("v1/player/{0}/buildings", sessionToken.PlayerId);

                return RestClient.GetDeferred<InventoryResponse>(
                        ServiceId,
                        apiText,
                        null,
                        sessionToken.RawToken,
                        null);
            })
            .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// PATCHes to v1/player/{playerId}/finishTarget/{buildingID}; goldAmount travels in the body
    /// under the item_amount key.
    /// </summary>
    public IPromise<InventoryResponse> FinishDeferred(long buildingID, Int64 goldAmount)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
                Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                var request = new FinishRequest(
                    sessionToken.PlayerId,
                    buildingID,
                    goldAmount);

                return RestClient
                    .PatchDeferred<InventoryResponse>(
                        ServiceId,
                        request.GetPath(),
                        request,
                        null,
                        sessionToken.RawToken,
                        null);
            })
            .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// DELETEs v1/player/{playerId}/building/{buildingID}/production. No request object is built
    /// here, so the transaction id is generated inline and sent as a query parameter.
    /// </summary>
    public IPromise<InventoryResponse> CancelConstructionDeferred(long buildingID)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
            Guard.Argument.IsNotNull(sessionToken, "sessionToken");
 
            string apiText = String.Format("v1/player/{0}/building/{1}/production", sessionToken.PlayerId,
                                            buildingID);

            var queryParams = new QueryParameterCollection();
            queryParams.Add("transaction_id", Guid.NewGuid().ToString());

            return RestClient.DeleteDeferred<InventoryResponse>(
                    ServiceId,
                    apiText,
                    null,
                    queryParams,
                    sessionToken.RawToken,
                    null);
        })
        .CatchCommonErrorsDefault();
    }

    /// <summary>
    /// DELETEs v1/player/{playerId}/building/{buildingID} with no query parameters, so unlike the
    /// other changes it carries no transaction id.
    /// </summary>
    public IPromise<InventoryResponse> DemolishDeferred(long buildingID)
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
            Guard.Argument.IsNotNull(sessionToken, "sessionToken");
 
            string apiText = String.Format("v1/player/{0}/building/{1}", sessionToken.PlayerId, buildingID);

            return RestClient.DeleteDeferred<InventoryResponse>(
                    ServiceId,
                    apiText,
                    null,
                    null,
                    sessionToken.RawToken,
                    null);
        })
        .CatchCommonErrorsDefault();
    }
}

/// <summary>
/// Body for placing a building. It is a separate type from the boost CreateRequest because it lives
/// in the BuildingServiceClient namespace, and PlayerID has no JsonProperty, so it only feeds
/// GetPath.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CreateRequest
{
    Guid PlayerID { get; set; }
    [JsonProperty(PropertyName = "building_def")]
    public Int64 BuildingDefinition { get; protected set; }
    [JsonProperty(PropertyName = "transaction_id")]
    public System.Guid TransactionID { get; protected set; }
    [JsonProperty(PropertyName = "slot")]
    public int Slot { get; protected set; }
    [JsonProperty(PropertyName = "is_instant")]
    public bool IsInstant { get; set; }
    /// <summary>
    /// DefaultValueHandling.Ignore drops this key when the value is 0, so a caller that passes no
    /// expected cost sends no gold_amount at all.
    /// </summary>
    [JsonProperty(PropertyName = "gold_amount", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Int64 ExpectedGoldCost { get; set; }

    public CreateRequest(Guid playerID, DataID buildingDef, int slot, bool isInstant, Int64 expectedGoldCost)
    {
        PlayerID = playerID;
        BuildingDefinition = buildingDef.ID;
        Slot = slot;
        IsInstant = isInstant;
        ExpectedGoldCost = expectedGoldCost;
        TransactionID = Guid.NewGuid();
    }

    /// <summary>
    /// The player Guid is formatted into the path in its default hyphenated form.
    /// </summary>
    public string GetPath()
    {
        return String.Format("v1/player/{0}/building", PlayerID);
    }

}

/// <summary>
/// Body for finishing a construction; PlayerID and BuildingID are not serialized and only shape the
/// path.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class FinishRequest
{
    Guid PlayerID { get; set; }
    long BuildingID { get; set; }

    /// <summary>
    /// Written under item_amount, the same key SpeedupRequest uses for its item count.
    /// </summary>
    [JsonProperty(PropertyName = "item_amount")]
    public Int64 GoldAmount { get; protected set; }
    [JsonProperty(PropertyName = "transaction_id")]
    public System.Guid TransactionID { get; protected set; }

    public FinishRequest(Guid playerId, long buildingID, Int64 goldAmount)
    {
        PlayerID = playerId;
        GoldAmount = goldAmount;
        TransactionID = System.Guid.NewGuid();
        BuildingID = buildingID;
    }

    public string GetPath()
    {
        return String.Format("v1/player/{0}/finishTarget/{1}", PlayerID, BuildingID);
    }
}

/// <summary>
/// Body for using a speedup item; SpeedupTargetID holds the buildingID passed in and appears only
/// in the path.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class SpeedupRequest
{
    Guid PlayerID { get; set; }
    long SpeedupTargetID { get; set; }

    [JsonProperty(PropertyName = "transaction_id")]
    public System.Guid TransactionID { get; protected set; }
    [JsonProperty(PropertyName = "item_def")]
    public Int64 ItemDefinition { get; protected set; }
    [JsonProperty(PropertyName = "item_amount")]
    public int ItemAmount { get; protected set; }


    public SpeedupRequest(Guid playerID, long buildingID, DataID itemDef, int itemAmount)
    {
        PlayerID = playerID;
        SpeedupTargetID = buildingID;
        ItemDefinition = itemDef.ID;
        ItemAmount = itemAmount;
        TransactionID = Guid.NewGuid();
    }

    public string GetPath()
    {
        return String.Format("v1/player/{0}/speedupTarget/{1}", PlayerID, SpeedupTargetID);
    }
}

/// <summary>
/// Body for upgrading an existing building, with the same gold_amount omission at 0 as
/// CreateRequest.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class UpgradeRequest
{
    Guid PlayerID { get; set; }
    long BuildingID { get; set; }

    [JsonProperty(PropertyName = "transaction_id")]
    public System.Guid TransactionID { get; protected set; }
    [JsonProperty(PropertyName = "is_instant")]
    public bool IsInstant { get; set; }
    [JsonProperty(PropertyName = "gold_amount", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Int64 ExpectedGoldCost { get; set; }


    public UpgradeRequest(Guid playerId, long buildingId, bool isInstant, Int64 expectedGoldCost)
    {
        PlayerID = playerId;
        BuildingID = buildingId;
        IsInstant = isInstant;
        ExpectedGoldCost = expectedGoldCost;
        // A new transaction id for each request object, so calling UpgradeDeferred twice for one
        // building sends two different ids.
        TransactionID = Guid.NewGuid();
    }

    public string GetPath()
    {
        return String.Format("v1/player/{0}/building/{1}", PlayerID, BuildingID);
    }
}

}
