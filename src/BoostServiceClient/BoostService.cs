/*
 * Client for the "boost" REST service: it applies a boost item for the signed-in player and
 * fetches the player's inventory. Both calls first wait for the account session token, then send a
 * request whose path and authorization come from that token, and resolve with an
 * InventoryResponse. A failed apply is rethrown as a GameException tagged with a UseBoostState,
 * while the fetch uses the shared CatchCommonErrorsDefault handling.
 */
using System;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using Newtonsoft.Json;
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine;
using Turbine.Threading;
using Turbine.Threading.Tasks;
using System.Net;
using ServiceClients;

namespace BoostServiceClient
{
public class BoostService
{
    /// <summary>
    /// Service key passed as the first argument of every RestClient call in this class.
    /// </summary>
    public const string ServiceId = "boost";

    protected IAccountService AccountService { get; private set; }
    protected IRestClient RestClient { get; private set; }
    protected IUnityTaskScheduler taskScheduler { get; private set; }


    public BoostService(IAccountService accountService, IRestClient restClient,
                        IUnityTaskScheduler scheduler)
    {
        AccountService = accountService;
        RestClient = restClient;
        taskScheduler = scheduler;
    }

    protected IPromise<ISessionToken> GetSessionTokenDeferred()
    {
        return AccountService.GetSessionTokenDeferred();
    }

    /// <summary>
    /// POSTs a CreateRequest to v1/player/{playerId}, with the item definition, gold flag and
    /// boostID in the body; boostID defaults to 0 when the caller leaves it out.
    /// </summary>
    public IPromise<InventoryResponse> BoostDeferred(DataID boostItem, bool useGold, long boostID = 0)
    {
        return GetSessionTokenDeferred()
            .ThenWaitFor(sessionToken => {
            // Rejects a null token before its PlayerId and RawToken are read; GetBoostsDeferred
            // repeats this guard.
            Guard.Argument.IsNotNull(sessionToken, "sessionToken");
            var request = new CreateRequest(
                    sessionToken.PlayerId,
                    boostItem,
                    useGold,
                    boostID);

                string apiText = String.Format("v1/player/{0}", sessionToken.PlayerId);

                return RestClient.PostDeferred<InventoryResponse>(
                    ServiceId,
                    apiText,
                    request,
                    null,
                    sessionToken.RawToken,
                    null);
            }).Catch(taskScheduler, ex => {
                // The handler runs through taskScheduler and throws on every path, so the null
                // below only satisfies the lambda's return type.
                HandleUseBoostErrors(ex);
                return null;
            });
    }

    /// <summary>
    /// Categories carried by the GameException that BoostDeferred raises when the request fails.
    /// </summary>
    public enum UseBoostState
    {
        InSOP,
        HostileMarchActive,
        Unhandled
    }

    /// <summary>
    /// Maps a failure to a UseBoostState and throws on every path. Only an HttpProblemException
    /// with status 400 and a known error code gets a specific state: for example, 400 with
    /// "ERROR_IN_SOP" gives InSOP. A 400 with any other code, any other status such as 500, or a
    /// non-HTTP exception all give Unhandled, and the original exception is passed to the
    /// GameException.
    /// </summary>
    void HandleUseBoostErrors(Exception genericException)
    {
        var ex = genericException as Turbine.WebUtils.HttpProblemException;

        if (ex == null)
    {
            throw new GameException<UseBoostState>(UseBoostState.Unhandled, genericException);
        }

        switch (ex.HttpProblem.StatusCode)
        {
        case HttpStatusCode.BadRequest:
               
            switch (ex.HttpProblem.ErrorCode)
            {
            case "ERROR_HOSTILE_MARCH":
                throw new GameException<UseBoostState>(UseBoostState.HostileMarchActive, genericException);

            case "ERROR_IN_SOP":
                throw new GameException<UseBoostState>(UseBoostState.InSOP, genericException);

            default:
                throw new GameException<UseBoostState>(UseBoostState.Unhandled, genericException);
            }

        default:
            throw new GameException<UseBoostState>(UseBoostState.Unhandled, genericException);
        }
    }

    /// <summary>
    /// GETs the same v1/player/{playerId} path that BoostDeferred POSTs to, so the HTTP verb alone
    /// selects the action; errors skip the UseBoostState mapping.
    /// </summary>
    public IPromise<InventoryResponse> GetBoostsDeferred()
    {
        return GetSessionTokenDeferred().ThenWaitFor(sessionToken => {
            Guard.Argument.IsNotNull(sessionToken, "sessionToken");
            string apiText = String.Format("v1/player/{0}", sessionToken.PlayerId);

            return RestClient.GetDeferred<InventoryResponse>(
                ServiceId,
                apiText,
                null,
                sessionToken.RawToken,
                null);
        })
        .CatchCommonErrorsDefault();
    }

}

/// <summary>
/// Body of the boost POST. Under OptIn only members marked JsonProperty are serialized, so the
/// private PlayerID stays out of the JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CreateRequest
{
    Guid PlayerID { get; set; }
    [JsonProperty(PropertyName = "boost_id")]
    public Int64 BoostID { get; protected set; }
    [JsonProperty(PropertyName = "transaction_id")]
    public System.Guid TransactionID { get; protected set; }
    [JsonProperty(PropertyName = "item_def")]
    public Int64 ItemDef { get; protected set; }
    [JsonProperty(PropertyName = "use_gold")]
    public bool UseGold { get; set;}

    public CreateRequest(Guid playerID, DataID boostItem, bool useGold, long boostID = 0)
    {
        PlayerID = playerID;
        BoostID = boostID;
        UseGold = useGold;
        ItemDef = boostItem.ID;
        // A new transaction id is made for each request object, so two BoostDeferred calls never
        // send the same one.
        TransactionID = Guid.NewGuid();
    }
}
}
