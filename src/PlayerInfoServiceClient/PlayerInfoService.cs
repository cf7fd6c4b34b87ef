/*
 * Wraps the "playerinfo" REST service, offering player name search and subscribe or unsubscribe
 * calls on the session player's feed. Each call waits for the account session token, builds its
 * path and query, and sends the token's raw value. Feed failures pass through
 * CatchCommonErrorsDefault and then a handler that turns an HttpProblemException's error code into
 * a GameException carrying a PlayerFeedSubscribeStatus; other errors are rethrown unchanged.
 * GetPlayerInfoRequest only builds a path, and PlayerFeedSubscriptionRequest is the JSON body of
 * the subscribe PUT.
 */
using Turbine;
using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using ServiceClients;
using ServiceClients.Shared;
using System;
using System.Collections.Generic;
using ServiceClients.PlayerInfo.Response;
using GameShared;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonObject = Newtonsoft.Json.JsonObjectAttribute;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;
using Turbine.Threading.Deferrable;

namespace PlayerInfoServiceClient
{
    public class PlayerInfoService
    {
        #region fields

        public const string ServiceId = "playerinfo";

        private const string SearchEndpoint = "/v1/search/name";
        /// <summary>
        /// The {0} is filled with the session player id; subscribe and unsubscribe use the same
        /// path and differ only by HTTP verb and where the data goes.
        /// </summary>
        private const string PlayerFeedSubscribeEndpoint = "v1/player/{0}/subscription";
        #endregion

        #region properties

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The log.</value>
        protected ILogger Log { get; private set; }
                
        /// <summary>
        /// Gets the account service.
        /// </summary>
        /// <value>The account service.</value>
        protected Turbine.Mgp.Accounts.IAccountService AccountService { get; private set; }

        /// <summary>
        /// Gets the rest client.
        /// </summary>
        /// <value>The rest client.</value>
        protected IRestClient RestClient { get; private set; }
        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayerInfoService"/> class.
        /// </summary>
        public PlayerInfoService(Turbine.Logging.ILogManager logManager, Turbine.Mgp.Accounts.IAccountService accountService, IRestClient restClient)
        {

            Log = logManager.GetLogger<PlayerInfoService>();                        
            AccountService = accountService;
            RestClient = restClient;


        }
        #endregion

        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred();
        }

        /// <summary>
        /// With the default maxResults of 1 the request asks for a single match. Unlike the feed
        /// calls, failures are neither passed to CatchCommonErrorsDefault nor mapped, so callers
        /// see the rejection as it comes.
        /// </summary>
        public IPromise<PlayerSearchResults> Search(string searchPattern, int maxResults = 1)
        {
            return GetSessionTokenDeferred().ThenWaitFor((sessionToken) =>
            {
                var query = new QueryParameterCollection();                
                query.Add("pattern", searchPattern);   
                // The count travels as text, for example 5 becomes "5".
                query.Add("max_results", maxResults.ToString());

                return RestClient.GetDeferred<PlayerSearchResults>(ServiceId, SearchEndpoint, query, sessionToken.RawToken);
            });           
        }

        public IPromise SubscribeToPlayerFeedDeferred(Guid commandID, List<string> categories)
        {            
            return AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");

                    var path = string.Format(PlayerFeedSubscribeEndpoint, sessionToken.PlayerId);
                    // Command id and categories go in the JSON body; the query collection stays
                    // empty.
                    var request = new PlayerFeedSubscriptionRequest(commandID, categories);
                    var query = new QueryParameterCollection();

                    return RestClient.PutDeferred(ServiceId, path, request, query, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault()
                .Catch((ex) =>
                {
                    // The as cast yields null for errors that are not HTTP problems, and the
                    // handler then returns, so the original exception is rethrown on the next
                    // line; for HTTP problems the handler throws its own GameException and the
                    // rethrow is never reached.
                    HandleSubscribeToFeedError(ex as Turbine.WebUtils.HttpProblemException);
                    throw ex;
                })
                .ToTypeless();
        }

        /// <summary>
        /// The delete sends no body, so the command id and categories go in the query instead.
        /// </summary>
        public IPromise UnsubscribeFromPlayerFeedDeferred(Guid commandID, List<string> categories)
        {
            return AccountService.GetSessionTokenDeferred().ThenWaitFor((sessionToken) =>
            {
                Argument.IsNotNull(sessionToken, "sessionToken");

                var path = string.Format(PlayerFeedSubscribeEndpoint, sessionToken.PlayerId);                    
                var query = new QueryParameterCollection
                    {
                        { "command_id", commandID.ToString() },
                        { "categories", String.Join(",", categories.ToArray()) }
                    };
                
                return RestClient.DeleteDeferred(ServiceId, path, null, query, sessionToken.RawToken);
            }).CatchCommonErrorsDefault()
            .Catch((ex) =>
            {
                HandleUnsubscribeFromFeedError(ex as Turbine.WebUtils.HttpProblemException);
                throw ex;
            })
              .ToTypeless();
        }

        /// <summary>
        /// Unsubscribe errors use exactly the same code-to-status mapping as subscribe errors.
        /// </summary>
        private void HandleUnsubscribeFromFeedError(Turbine.WebUtils.HttpProblemException ex)
        {
            HandleSubscribeToFeedError(ex);
        }

        private void HandleSubscribeToFeedError(Turbine.WebUtils.HttpProblemException ex)
        {
            if(ex == null)
            {
                return;
            }
            
            // Always ends by throwing for a non-null exception: three known codes map to specific
            // statuses and everything else falls to default.
            switch (ex.HttpProblem.ErrorCode)
            {
                case "ERROR_CLIENT":
                    throw new GameException<PlayerFeedSubscribeStatus>(PlayerFeedSubscribeStatus.ClientError,ex);
                case "ERROR_NO_PLAYER":
                    throw new GameException<PlayerFeedSubscribeStatus>(PlayerFeedSubscribeStatus.NotFound, ex);
                case "ERROR_SERVER":
                    throw new GameException<PlayerFeedSubscribeStatus>(PlayerFeedSubscribeStatus.ServerError, ex);

                // Any unrecognized code, including a null one, becomes Unhandled.
                default:
                    throw new GameException<PlayerFeedSubscribeStatus>(PlayerFeedSubscribeStatus.Unhandled, ex);
            }
        }

        /// <summary>
        /// Unhandled is the first member, so it is also the default value of this enum.
        /// </summary>
        public enum PlayerFeedSubscribeStatus
        {
            Unhandled,
            ClientError,
            ServerError,
            NotFound,
        }
    }

    /// <summary>
    /// Builds only the relative path for a player; the Guid uses its default hyphenated format.
    /// </summary>
    public class GetPlayerInfoRequest
    {
        public static string GetPath(Guid playerId)
        {
            return $"v1/player/{playerId}";
        }
}


    /// <summary>
    /// Opt-in serialization writes only the two marked properties, giving a body with "categories"
    /// and "command_id".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerFeedSubscriptionRequest
    {
        [JsonProperty("categories")]
      	public List<string> Categories { get; private set; }
        [JsonProperty("command_id")]
        public Guid CommandID { get; private set; }

        public PlayerFeedSubscriptionRequest(Guid commandID, List<string> categories)
        {
            CommandID = commandID;
            Categories = categories;
        }
}
}
