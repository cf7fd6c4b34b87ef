using Turbine;
using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using System;
using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json;

namespace PropertyCacheServiceClient
{
    /// <summary>
    /// Reads the signed-in player's cached property values and manages that player's subscriptions
    /// to the property event feed.
    /// </summary>
    public class PropertyCacheService
    {

        public const string ServiceId = "property-cache";

        /// <summary>
        /// The {0} slot is filled with the session player's ID, so the same path is used for
        /// subscribe (PUT) and unsubscribe (DELETE).
        /// </summary>
        private const string FeedSubscribeEndpoint = "v1/event/owner/{0}/subscription";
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

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyCacheService"/> class.
        /// </summary>
        public PropertyCacheService(Turbine.Logging.ILogManager logManager, IRestClient restClient, IAccountService accountService)
        {
            Log = logManager.GetLogger<PropertyCacheService>();                        
            RestClient = restClient;
            AccountService = accountService;
            
        }
        
        /// <summary>
        /// Get the session token deferred
        /// </summary>
        /// <returns>The session token deferred.</returns>
        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred();
        }

        /// <summary>
        /// Builds and starts a request to get all property values.            
        /// </summary>
        /// <returns>The properties deferred.</returns>
        public IPromise<PropertyResponse> GetPropertiesDeferred()
        {            
            return GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken,"sessionToken");                    
                    // Null query. The player ID comes from the token and not from a parameter, so
                    // this method can only read the caller's own properties.
                    return RestClient.GetDeferred<PropertyResponse>(ServiceId,$"v1/properties/{sessionToken.PlayerId}", null, sessionToken.RawToken);                    
                });
        }

        /// <summary>
        /// Posts a request to subscribe to a PlayerCategory for a specified player
        /// </summary>
        /// <returns>nothing (a promise)</returns>
        public IPromise SubscribeToPropertyFeedDeferred(Guid commandID, List<string> categories)
        {
            // Subscribing sends its data in the request body, while unsubscribing sends it as
            // query parameters.
            return AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");

                    var path = string.Format(FeedSubscribeEndpoint, sessionToken.PlayerId);
                    var request = new PropertyFeedSubscriptionRequest(commandID, categories);
                    var query = new QueryParameterCollection();

                    // The query collection is empty; the command ID and categories travel only in
                    // the JSON body.
                    return RestClient.PutDeferred(ServiceId, path, request, query, sessionToken.RawToken);
                })
                .Catch((ex) =>
                {
                    // Rethrows without translation, so callers see the raw REST error. No
                    // common-error handling is done here, unlike the push, player info and offer
                    // clients.
                    throw ex;
                })
              .ToTypeless();
        }

        /// <summary>
        /// Unsubscribes from property feed deferred.
        /// </summary>
        /// <returns>The from property feed deferred.</returns>
        /// <param name="commandID">Command identifier.</param>
        /// <param name="categories">Categories.</param>
        public IPromise UnsubscribeFromPropertyFeedDeferred(Guid commandID, List<string> categories)
        {
            // categories must not be null, or ToArray throws inside the continuation. An empty
            // list sends an empty "categories" value.
            return AccountService.GetSessionTokenDeferred().ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");

                    var path = string.Format(FeedSubscribeEndpoint, sessionToken.PlayerId);                    
                    var query = new QueryParameterCollection
                    {
                        { "command_id", commandID.ToString() },
                        { "categories", String.Join(",", categories.ToArray()) }
                    };

                    return RestClient.DeleteDeferred(ServiceId, path, null, query, sessionToken.RawToken);
                })
                .Catch((ex) =>
                {
                    throw ex;
                })
              .ToTypeless();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PropertyFeedSubscriptionRequest
    {
        [JsonProperty("categories")]
      	public List<string> Categories { get; private set; }
        [JsonProperty("command_id")]
        public Guid CommandID { get; private set; }

        public PropertyFeedSubscriptionRequest(Guid commandID, List<string> categories)
        {
            CommandID = commandID;
            // The caller's list is stored, not a copy, so changing it before serialization changes
            // what is sent.
            Categories = categories;
        }
}

}
