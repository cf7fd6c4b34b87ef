/*
 * Requests a server-side combat test and turns its failures into typed game errors.
 * TestCombatDeferred waits for a session token from the account service, then POSTs the request to
 * the combat service's test path with the raw token. Any failure in that chain goes to
 * HandleTestCombatError, which maps it to a CombatTestStatus. The other classes are the JSON
 * shapes: the request lists army loadouts per user and per side, and the response returns per-user
 * troop deltas plus a round-by-round log.
 */
namespace CombatServiceClient
{
    using System;
    using System.Net;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Turbine.Logging;
    using Turbine.Mgp.Accounts;
    using Turbine;
    using Turbine.Threading.Tasks;
    using Turbine.Threading.Deferrable;
    using Turbine.WebUtils;
    using GameShared;

    public class CombatService : ICombatService
    {
        public const string ServiceId = "combat";
        protected const string TestEndpoint = "/v1/test/combat";

        protected IRestClient RestClient { get; private set; }
        protected ILogger Log { get; private set; }
        protected IAccountService AccountService { get; private set; }
        public ITaskScheduler TaskScheduler { get; set; }

        public CombatService(ILogManager logManager, IAccountService accountService, IUnityTaskScheduler scheduler, IRestClient restClient)
        {
            // The three stored dependencies are checked before anything is assigned; logManager is
            // not checked and is dereferenced directly below.
            Guard.Argument.IsNotNull(restClient, "restClient", "IRestClient");
            Guard.Argument.IsNotNull(accountService, "accountService", "IAccountService");
            Guard.Argument.IsNotNull(scheduler, "scheduler", "IUnityTaskScheduler");

            Log = logManager.GetLogger<CombatService>();
            AccountService = accountService;
            TaskScheduler = scheduler;
            RestClient = restClient;
        }

        public IPromise<CombatTestResponse> TestCombatDeferred(CombatTestRequest request)
        {
            Guard.Argument.IsNotNull(request, "request");

            
            // The token must resolve first because the POST needs token.RawToken; the request
            // object is the body, and the reply is deserialized as CombatTestResponse.
            return 
                this.AccountService
                    .GetSessionTokenDeferred()
                    .ThenWaitFor(token => RestClient.PostDeferred<CombatTestResponse>(ServiceId, TestEndpoint, request, null, token.RawToken))
                    .Catch(ex => 
                    {
                        // HandleTestCombatError throws in every branch, so the error leaves here
                        // as a GameException carrying a status and the original exception.
                        HandleTestCombatError(ex);
                        throw new Exception(ex.Message);
                    });
        }


        /// <summary>
        /// Anything that is not an HttpProblemException is Unhandled; for HTTP problems, 400
        /// becomes Invalid, 500 becomes ServerError, and any other code, for example 404 or 503,
        /// becomes Unhandled.
        /// </summary>
        private void HandleTestCombatError(Exception ex)
        {
            HttpProblemException httpProblemException = ex as HttpProblemException;

            if (httpProblemException == null)
            {
                throw new GameException<CombatTestStatus>(CombatTestStatus.Unhandled, ex);
            }

            switch (httpProblemException.HttpProblem.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    throw new GameException<CombatTestStatus>(CombatTestStatus.Invalid, ex);

                case HttpStatusCode.InternalServerError:
                    throw new GameException<CombatTestStatus>(CombatTestStatus.ServerError, ex);

                default:
                    throw new GameException<CombatTestStatus>(CombatTestStatus.Unhandled, ex);
            }
        }
        
        /// <summary>
        /// Unhandled is the fallback for non-HTTP failures and unrecognised status codes.
        /// </summary>
        public enum CombatTestStatus
        {
            Unhandled,
            Invalid,
            ServerError,
        }
    }

    /// <summary>
    /// OptOut serializes every public field; only staticDataVersion gets a renamed key, the two
    /// nested maps use their field names as keys.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CombatTestRequest
    {
        [JsonProperty("static_data_version")]
        public string staticDataVersion;

        //attackerUserID -> { attackerID -> [armyloadout] }    
        public Dictionary<Guid, Dictionary<string, ArmyLoadout[]>> attackers;


        //defenderUserID -> { defenderID -> [armyloadout] }
        public Dictionary<Guid, Dictionary<string, ArmyLoadout[]>> defenders;
    }

    /// <summary>
    /// Field names are sent unchanged, which is why troop_def keeps its snake_case name.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ArmyLoadout
    {
        public int level;
        public long quantity;
        public long troop_def;
    }

    /// <summary>
    /// Only JsonProperty fields are read, and unnamed ones use the field name as key; both maps are
    /// keyed by user Guid.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CombatTestResponse
    {
        [JsonProperty]
        public Dictionary<Guid, LoadoutDelta> attackers;
        
        [JsonProperty]
        public Dictionary<Guid, LoadoutDelta> defenders;
        
        [JsonProperty]
        public CombatRoundList log;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class CombatRoundList
    {
        [JsonProperty]
        public CombatRound[] rounds;
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class LoadoutDelta
    {
        /// <summary>
        /// The wire key loadout_delta is mapped onto the differently named Troops.
        /// </summary>
        [JsonProperty("loadout_delta")]
        public TroopDelta[] Troops;
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class TroopDelta
    {
        [JsonProperty("casualties_caused")]
        public long casualtiesCaused;
        [JsonProperty("casualties_taken")]
        public long casualtiesTaken;
        [JsonProperty]
        public long level;
        [JsonProperty("quantity_remaining")]
        public long quantityRemaining;
        [JsonProperty("troop_def")]
        public long troopDef;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class CombatRound
    {
        [JsonProperty("trap_round")]
        public bool trapRound;
        [JsonProperty("round_number")]
        public int roundNumber;
        [JsonProperty]
        public CombatAttack[] attacks;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class CombatAttack
    {
        [JsonProperty]
        public long casualties;
        [JsonProperty]
        public CombatArmy attacker;
        [JsonProperty]
        public CombatArmy defender;
        [JsonProperty("attacker_modifiers")]
        public IDictionary<string, float> attackerModifiers;
        [JsonProperty("defender_modifiers")]
        public IDictionary<string, float> defenderModifiers;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class CombatArmy
    {
        [JsonProperty]
        public string name;
        [JsonProperty]
        public long quantity;
        [JsonProperty]
        public Unit[] units;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Unit
    {
        [JsonProperty]
        public string name;
        [JsonProperty]
        public long quantity;
        [JsonProperty("unit_def")]
        public long unitDef;
    }
}
