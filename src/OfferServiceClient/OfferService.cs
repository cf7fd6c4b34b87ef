/*
 * Fetches and claims store offers for the signed-in player through the REST service registered as
 * "offer". Each public call first waits for the account service's session token, then puts the
 * token's player id in the path and passes its raw token with the request. GetOffersDeferred
 * raises OffersUpdated with the returned offers before handing the response on.
 * ClaimPurchaseDeferred refuses the Unknown platform up front and then posts the receipt. Both
 * chains end with CatchCommonErrorsDefault.
 */
using System;
using Turbine;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using static Turbine.Guard;
using Turbine.Logging;
using Newtonsoft.Json;
using Turbine.Threading.Deferrable;

using ServiceClients;
using ServiceClients.Offer.Request;
using ServiceClients.Offer.Response;
using JsonObject = Newtonsoft.Json.JsonObjectAttribute;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;

namespace OfferServiceClient
{
    public class OfferService
    {
        public const string ServiceId = "offer";

        /// <summary>
        /// Member names go to the server through ToString exactly as written, so apple becomes
        /// "apple"; renaming a member changes the value sent.
        /// </summary>
        public enum KnownStorePlatform
        {
            Unknown,
            apple,
            google,
            testing
        }

        public event EventHandler<OffersUpdatedEventArgs> OffersUpdated;

        protected IAccountService AccountService { get; private set; }

        protected IRestClient RestClient { get; private set; }

        protected ILogger Logger { get; private set; }

        /// <summary>
        /// This is an instance property, so it needs an existing OfferService, and it returns
        /// whatever instance the provider has registered, which need not be this one.
        /// </summary>
        public OfferService Current => ServiceProvider.Current.GetRequiredService<OfferService>();

        public OfferService(IAccountService accountService, IRestClient restClient, ILogManager logManager)
        {
            AccountService = accountService;
            RestClient = restClient;
            // GetType() names the logger after the runtime type, so a subclass logs under its own
            // name.
            Logger = logManager.GetLogger(GetType());
        }

        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred();
        }

        public IPromise<OfferResponse> GetOffersDeferred(KnownStorePlatform storePlatform)
        {
            return AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");
                    var queryParameters = new QueryParameterCollection();
                    // For example KnownStorePlatform.google sends store=google; Unknown is not
                    // filtered here and would send "Unknown".
                    queryParameters["store"] = storePlatform.ToString();
                    return RestClient.GetDeferred<OfferResponse>(ServiceId, $"v1/player/{sessionToken.PlayerId}", queryParameters, sessionToken.RawToken);

                }).Then((response)=>
                {
                    // Runs only when the request succeeds, and handlers run before the caller's
                    // continuations receive the response.
                    OffersUpdated?.Invoke(this, new OffersUpdatedEventArgs { Offers = response.AvailableOffers });
                    return response;
                }).CatchCommonErrorsDefault();
        }

        public IPromise<ClaimResponse> ClaimPurchaseDeferred(KnownStorePlatform platform,string receiptData)
        {
            // Throws synchronously before any promise exists, so the caller gets an exception from
            // the call itself and not a rejected promise.
            if(platform == KnownStorePlatform.Unknown)
            {
                Logger.Warn("Attempted to claim purchase on an unknown platform. Got a receipt somehow?");
                throw new PlatformNotSupportedException();

            }
            // Built once, before the token arrives; the continuation captures this same instance.
            var request = new ClaimRequest()
            {
                PlatformId = platform.ToString(),
                Receipt = receiptData
            };
            Logger.Info("Attempting to claim purchase with platform [{0}].", platform);

            var promise = AccountService.GetSessionTokenDeferred()
                .ThenWaitFor((sessionToken) =>
                {
                    Argument.IsNotNull(sessionToken, "sessionToken");

                    // Null query parameters; the claim data travels only in the request body.
                    return RestClient.PostDeferred<ClaimResponse>(ServiceId,$"v1/player/{sessionToken.PlayerId}", request,null, sessionToken.RawToken);

                }).CatchCommonErrorsDefault();

            return promise;

        }



    }
}
