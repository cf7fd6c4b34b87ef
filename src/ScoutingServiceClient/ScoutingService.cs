/*
 * Fetches the marches heading toward the current player. It first resolves a session token from
 * the account service, then issues a GET on the "scouting" service, passing the token's raw value,
 * and deserializes the reply into GetIncomingMarchesResponse. Errors from either step pass through
 * CatchCommonErrorsDefault.
 */
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using Turbine;
using ServiceClients;

namespace ScoutingServiceClient
{
	public class ScoutingService
	{
		/// <summary>
		/// Passed to the REST client as the service identifier for every request.
		/// </summary>
		public const string ServiceId = "scouting";

		protected ILogger Log { get; private set; }

		private IAccountService AccountService { get; set; }
		private IRestClient RestClient { get; set; }

		public ScoutingService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<ScoutingService>();

			// Null dependencies are rejected here, before any request can be made.
			Guard.Argument.IsNotNull(accountService, "accountService", "IAccountService");
			Guard.Argument.IsNotNull(restClient, "restClient", "IRestClient");

			AccountService = accountService;
			RestClient = restClient;
		}

		#region GetIncomingMarches
		public IPromise<GetIncomingMarchesResponse> GetIncomingMarchesDeferred()
		{
			return AccountService.GetSessionTokenDeferred().ThenWaitFor((sessionToken) =>
			{
				Guard.Argument.IsNotNull(sessionToken, "sessionToken");

				// For example, a player ID of P gives the path v1/player/P/incoming with no query
				// parameters.
				return RestClient.GetDeferred<GetIncomingMarchesResponse>(ServiceId, $"v1/player/{sessionToken.PlayerId}/incoming", null, sessionToken.RawToken);
			}).CatchCommonErrorsDefault();
		}
		#endregion
	}
}
