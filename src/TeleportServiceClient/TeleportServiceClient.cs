/*
 * Two calls against the same owner home endpoint of the "teleport" REST service:
 * GetNewHomeDeferred POSTs a HomeRequest and TeleportDeferred PUTs a TeleportRequest. Both wait
 * for the account session token, fill TeleportEndpoint with the token's PlayerId and send the raw
 * token with the request. A completed call resolves to Success without reading the response body.
 * Failures go through a handler that maps the server's problem error code onto a status enum and
 * rethrows it wrapped in a GameException.
 */
using System;
using Newtonsoft.Json;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using Turbine.Logging;
using static Turbine.Guard;
using GameShared;
using GameShared.Map;

namespace TeleportServiceClient {
	public class TeleportService 
	{
		/// <summary>
		/// Statuses carried by GameException&lt;TeleportStatus&gt;; Success is the only value a
		/// completed teleport resolves with.
		/// </summary>
		public enum TeleportStatus
		{
            InvalidParamters,
            UnknownError,
			Success
		}
		
		public enum HomeStatus
		{
            InvalidOwnerIDError,
			PlayerHasHomeError,
			UnknownError,
			Success
		}

		public const string ServiceId = "teleport";
		/// <summary>
		/// Filled with the session's PlayerId; the home POST and the teleport PUT share this one
		/// path and differ only by HTTP verb and body.
		/// </summary>
		private const string TeleportEndpoint = "/v1/owner/{0}/home";

		protected ILogger Log { get; private set; }
		protected IAccountService AccountService { get; private set; }
		protected IRestClient RestClient { get; private set; }
		
		public TeleportService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<TeleportService>();
			AccountService = accountService;
			RestClient = restClient;
		}

        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred();
        }

		public IPromise<HomeStatus> GetNewHomeDeferred (long mapID)
		{
			var request = new HomeRequest (mapID);
			return GetSessionTokenDeferred()
			.ThenWaitFor(sessionToken =>
			{
				Argument.IsNotNull(sessionToken, "sessionToken");
				
				var path = string.Format(TeleportEndpoint, sessionToken.PlayerId);
				// The response payload is never read; any completed POST resolves to
				// HomeStatus.Success.
				return this.RestClient.PostDeferred(ServiceId, path, request, null, sessionToken.RawToken)
					.Then(response =>
					{
						return HomeStatus.Success;
					});
			})
			.Catch<HomeStatus>(ex =>
			{
				return HandleHomeError (ex);
			});
		}
		
		public IPromise<TeleportStatus> TeleportDeferred (long mapID, DataID intent, MapCoord? location = null)
		{
			// Only intent.Name is sent, as teleport_intent; location stays null when the caller
			// gives none.
			var request = new TeleportRequest (mapID, intent.Name, location);
			return GetSessionTokenDeferred () 
				.ThenWaitFor (sessionToken => 
		    {
						Argument.IsNotNull (sessionToken, "sessionToken");

						var path = string.Format (TeleportEndpoint, sessionToken.PlayerId);
						return this.RestClient.PutDeferred (ServiceId, path, request, null, sessionToken.RawToken)
			                .Then (response => {
					        return TeleportStatus.Success;
				           });
				})
				.Catch<TeleportStatus,Exception>(ex =>
				{
					return HandleTeleportError (ex);
				});
		}

		/// <summary>
		/// Every path throws a GameException&lt;TeleportStatus&gt; wrapping ex, and none returns a
		/// value. Failures that are not HttpProblemException become UnknownError, the three listed
		/// client error codes all map to InvalidParamters, and any other code maps to UnknownError.
		/// </summary>
		private TeleportStatus HandleTeleportError(Exception ex)
		{
            var httpException = ex as HttpProblemException;
		    if (httpException == null)
		    {
		        throw new GameException<TeleportStatus>(TeleportStatus.UnknownError, ex);
		    }

            switch (httpException.HttpProblem.ErrorCode)
            {
                case "ERROR_INVALID_LOCATION":
                    throw new GameException<TeleportStatus>(TeleportStatus.InvalidParamters, ex);
                case "ERROR_CLIENT_INVALID_OWNER_ID":
                    throw new GameException<TeleportStatus>(TeleportStatus.InvalidParamters, ex);
                case "ERROR_INVALID_INTENT_TYPE":
                    throw new GameException<TeleportStatus>(TeleportStatus.InvalidParamters, ex);

                default:
                    throw new GameException<TeleportStatus>(TeleportStatus.UnknownError, ex);
            }
		}
		
		/// <summary>
		/// Same scheme for the home call: ERROR_PLAYER_HAS_HOME gives PlayerHasHomeError and
		/// ERROR_CLIENT_INVALID_OWNER_ID gives InvalidOwnerIDError. Anything else, including
		/// exceptions that are not HttpProblemException, gives UnknownError. Every path throws.
		/// </summary>
		private HomeStatus HandleHomeError(Exception ex)
		{
            var httpException = ex as HttpProblemException;
		    if (httpException == null)
		    {
		        throw new GameException<HomeStatus>(HomeStatus.UnknownError, ex);
		    }

            switch (httpException.HttpProblem.ErrorCode)
            {				
                case "ERROR_PLAYER_HAS_HOME":
                    throw new GameException<HomeStatus>(HomeStatus.PlayerHasHomeError, ex);
				case "ERROR_CLIENT_INVALID_OWNER_ID":
					throw new GameException<HomeStatus>(HomeStatus.InvalidOwnerIDError, ex);

                default:
                    throw new GameException<HomeStatus>(HomeStatus.UnknownError, ex);
            }
		}
    }

    /// <summary>
    /// With OptIn only map_id is serialized; the private field is set once by the constructor.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HomeRequest
    {
        [JsonProperty("map_id")]
        private long mapID;

		public HomeRequest (long id)
		{
			mapID = id;
		}
    }

	[JsonObject(MemberSerialization.OptIn)]
	public class TeleportRequest
	{
		[JsonProperty("map_id")]
		private long mapID;

        [JsonProperty("teleport_intent")]
        private string teleportIntent;

        /// <summary>
        /// No name is given, so Newtonsoft writes this under the member name, location.
        /// </summary>
        [JsonProperty]
		private MapCoord? location = null;

		public TeleportRequest (long id, string intent, MapCoord? rect = null)
		{
			mapID = id;
            teleportIntent = intent;
            if (rect != null) {
                location = rect;
            }
		}
	}
}
