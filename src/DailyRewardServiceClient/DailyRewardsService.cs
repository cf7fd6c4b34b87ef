/*
 * Client for the daily-reward backend, with a fetch and a claim for each of its two tracks,
 * cumulative and consecutive. Every public call first runs the ripcord check for its track, then
 * asks the account service for a session token, builds a request object from the token's player ID
 * and sends it through the REST client with the raw token. Fetches are GETs on the request's path,
 * while claims POST the request object itself, whose only serialized member is the position. Each
 * chain ends in CatchCommonErrorsDefault, and callers get back one promise that covers both the
 * token lookup and the web call.
 */
using ServiceClients;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;

namespace DailyRewardServiceClient
{
    /// <summary>
    /// Client for the daily rewards service.
    /// </summary>
    public class DailyRewardsService
    {
        /// <summary>
        /// Service name passed to every RestClient call, alongside the path each request object
        /// builds.
        /// </summary>
        public const string ServiceId = "daily-reward";

        /// <summary>
        /// Ripcord keys checked at the start of each public call; the cumulative methods use this
        /// one and the consecutive methods use the next.
        /// </summary>
        private const string ripcordIdCumulative = "ripcord_DailyRewards_Cumulative";
        private const string ripcordIdConsecutive = "ripcord_DailyRewards_Consecutive";

        /// <summary>
        /// Log instance.
        /// </summary>
        protected ILogger Log { get; private set; }

        /// <summary>
        /// Account service dependency.
        /// </summary>
        protected IAccountService AccountService { get; private set; }

        /// <summary>
        /// Web client service
        /// </summary>
        protected IRestClient RestClient { get; private set; }

        /// <summary>
        /// Create a new Daily Rewards service object.
        /// </summary>
        /// <param name="logManager">The current logging manager.</param>
        /// <param name="accountService">Account acquisition service.</param>
        /// <param name="restClient">The REST client used to reach the service.</param>
        public DailyRewardsService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
        {
            Log = logManager.GetLogger<DailyRewardsService>();
            AccountService = accountService;
            RestClient = restClient;
        }

        /// <summary>
        /// Request the current session token deferred.
        /// </summary>
        /// <returns></returns>
        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred();
        }

        /// <summary>
        /// Both window sizes default to the request's maximum of 16, and larger values are cut to
        /// 16 by the request constructor, so before=40, after=5 asks for before=16&amp;after=5;
        /// negative values are not clamped.
        /// </summary>
        public IPromise<GetCumulativeRewardsResponse> GetCumulativeRewardsDeferred(int before = GetCumulativeRewardsRequest.MAX_REWARDS_REQUEST_SIZE,int after = GetCumulativeRewardsRequest.MAX_REWARDS_REQUEST_SIZE)
        {
            // Runs synchronously before any promise is built, so it applies at call time rather
            // than inside the chain.
            GameShared.RipcordModel.Current.EnforceRipcord(ripcordIdCumulative);

            return GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    // The player ID is read from the token on the next line, so a null token is
                    // caught here before it is dereferenced.
                    Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new GetCumulativeRewardsRequest(sessionToken.PlayerId, before, after);
                    // The path already carries the before/after window as a query string.
                    return RestClient.GetDeferred<GetCumulativeRewardsResponse>(ServiceId, request.Path, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }

        public IPromise<GetConsecutiveRewardsResponse> GetConsecutiveRewardsDeferred()
        {
            GameShared.RipcordModel.Current.EnforceRipcord(ripcordIdConsecutive);

            return GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    // Same path as the consecutive claim; only the HTTP verb differs.
                    var request = new GetConsecutiveRewardsRequest(sessionToken.PlayerId);
                    return RestClient.GetDeferred<GetConsecutiveRewardsResponse>(ServiceId, request.Path, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }

        public IPromise<ClaimConsecutiveRewardsResponse> ClaimConsecutiveRewardsDeferred(int position)
        {
            GameShared.RipcordModel.Current.EnforceRipcord(ripcordIdConsecutive);

            return GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new ClaimConsecutiveRewardsRequest(sessionToken.PlayerId, position);
                    // The request object is posted as the body and serializes to just {"pos":
                    // position}; the player ID travels only in the path.
                    return RestClient.PostDeferred<ClaimConsecutiveRewardsResponse>(ServiceId, request.Path, request, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }

        public IPromise<ClaimCumulativeRewardsResponse> ClaimCumulativeRewardsDeferred(int position)
        {
            GameShared.RipcordModel.Current.EnforceRipcord(ripcordIdCumulative);

            return GetSessionTokenDeferred()
                .ThenWaitFor(sessionToken =>
                {
                    Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");
                    var request = new ClaimCumulativeRewardsRequest(sessionToken.PlayerId, position);
                    // Same path as the cumulative fetch minus its query string, posted with the
                    // position.
                    return RestClient.PostDeferred<ClaimCumulativeRewardsResponse>(ServiceId, request.Path, request, null, sessionToken.RawToken);
                })
                .CatchCommonErrorsDefault();
        }
    }
}
