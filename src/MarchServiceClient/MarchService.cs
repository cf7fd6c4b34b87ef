/*
 * Client for the march REST services that fetches, searches, creates, joins, recalls and kicks
 * marches and rallies, each as a promise chain. Every call first asks AccountService for a session
 * token, then issues one REST request with that token's raw value, and ends in a Catch run on
 * TaskScheduler. Lookups, recall, search and kick go to the "march" service; create, rally, join
 * and rally lookup go to "march-validation". The create-type calls also push the returned
 * inventory into InventoryCache. Failures become GameException values carrying one of the status
 * enums declared here, except for kicks, which resolve to null.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.WebUtils;

using GameShared;
using GameShared.Combat;
using GameShared.Map;
using StaminaServiceClient;

namespace MarchServiceClient
{
	public class MarchService : IMarchService
	{
		/// <summary>
		/// These are the service ids handed to RestClient, and the id a call uses decides which
		/// backend handles it.
		/// </summary>
		public const string ServiceId = "march";
		public const string MarchValidationServiceId = "march-validation";
		private const string ServiceName = "troop-march";
		/// <summary>
		/// The paths are String.Format templates; for example, GetMarchEndpoint with march id 42
		/// becomes "/v1/march/42".
		/// </summary>
		private const string GetMarchEndpoint = "/v1/march/{0}";
		private const string GetRallyEndpoint = "/v1/rally/{0}";
		private const string GetMarchByOwnerEndpoint = "/v1/owner/{0}/march";
		private const string SearchMarchesEndpoint = "/v1/march";
		/// <summary>
		/// It is filled with the player id and the march id, so player P and march 42 give
		/// "/v1/owner/P/march/42".
		/// </summary>
		private const string RecallMarchEndpoint = "/v1/owner/{0}/march/{1}";
		private const string RallyKickEndpoint = "/v1/march/{0}/kick/{1}";

		/// <summary>
		/// Values for CreateMarchRequest.marchType, sent as march_type.
		/// </summary>
		public static class MarchType
		{
			public const string SCOUT = "scout";
			public const string MONSTER_COMBAT = "monster-combat";
			public const string PLAYER_COMBAT = "player-combat";
			public const string FORAGE = "forage";
			public const string CAMP = "camp";
			public const string REINFORCE = "reinforce";
			public const string SOP_OCCUPY = "sop-occupy";
			public const string SOP_ATTACK = "sop-attack";
			public const string GATHERING = "gathering";
			public const string JOIN_RALLY = "join-rally";
			public const string RALLY = "rally";
		}

		/// <summary>
		/// Status codes carried by the GameException that HandleSearchError throws.
		/// </summary>
		public enum SearchMarchState
		{
			Unhandled,
			ClientError,
			ServerError,
		}

		/// <summary>
		/// Outcome codes for create, rally and join failures; HandleCreateMarchError maps several
		/// server error codes onto the same value.
		/// </summary>
		public enum CreateMarchStatus
		{
			Unhandled,
			InvalidMarchRequest,
			OverMarchLimit,
			NotEnoughTroops,
			InsufficientStamina,
			TooLowLevel,
			MonsterLevelTooHigh,
			TargetIsShielded
		}

		public enum RecallMarchStatus
		{
			Unhandled,
			InvalidMarchId,
			InvalidOwner,
			MarchNotFound,
			Forbidden,
			ServerError
		}

		public enum GetMarchStatus
		{
			Unhandled,
			InvalidMarchId,
			MarchNotFound,
			ServerError
		}

		protected Turbine.Logging.ILogger Log { get; private set; }

		private IAccountService AccountService { get; set; }
		private IUnityTaskScheduler TaskScheduler { get; set; }
		private IRestClient RestClient { get; set; }
		private InventoryCache InventoryCache { get; set; }

		public MarchService(Turbine.Logging.ILogManager logManager,
			IAccountService accountService,
			IUnityTaskScheduler scheduler,
			IRestClient restClient,
			InventoryCache inventoryCache)
		{
			// The logger is obtained before the guards run. Each guard throws on a null
			// dependency, so a constructed service always holds all four.
			Log = logManager.GetLogger<MarchService>();
			Guard.Argument.IsNotNull(accountService, "accountService", "IAccountService");
			Guard.Argument.IsNotNull(scheduler, "scheduler", "IUnityTaskScheduler");
			Guard.Argument.IsNotNull(restClient, "restClient", "IRestClient");
			Guard.Argument.IsNotNull(inventoryCache, "inventoryCache", "InventoryCache");

			AccountService = accountService;
			TaskScheduler = scheduler;
			RestClient = restClient;
			InventoryCache = inventoryCache;
		}

		/// <summary>
		/// Looks up one march by id with metadata. The promise resolves with the parsed reply or
		/// rejects with a GameException&lt;GetMarchStatus&gt;.
		/// </summary>
		public IPromise<GetMarchResponse> GetMarchDeferred(GetMarchRequest request)
		{
			// The request is sealed before the asynchronous steps that read request.marchId.
			request.Seal();
			return AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((token) =>
				{
					var queryParams = new QueryParameterCollection();
					queryParams.Add("metadata", "1");
					return RestClient.GetDeferred<GetMarchResponse>(ServiceId, String.Format(GetMarchEndpoint, request.marchId), queryParams, token.RawToken);
				})
				.Catch<GetMarchResponse>(TaskScheduler, (ex) => {
					HandleGetMarchError(ex, request.marchId);
					return null;
				});
		}

		/// <summary>
		/// Same lookup as GetMarchDeferred, but against the rally endpoint of the march-validation
		/// service; errors go through the same GetMarchStatus handler.
		/// </summary>
		public IPromise<GetMarchResponse> GetRallyDeferred(GetMarchRequest request)
		{
			request.Seal();
			return AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((token) =>
				{
					var queryParams = new QueryParameterCollection();
					queryParams.Add("metadata", "1");
					return RestClient.GetDeferred<GetMarchResponse>(MarchValidationServiceId, String.Format(GetRallyEndpoint, request.marchId), queryParams, token.RawToken);
				})
				.Catch<GetMarchResponse>(TaskScheduler, (ex) => {
					HandleGetMarchError(ex, request.marchId);
					return null;
				});
		}

		/// <summary>
		/// Recalls one of the current player's marches with a PATCH that has no body, and resolves
		/// with the updated march.
		/// </summary>
		public IPromise<MarchResponseObject> RecallMarchDeferred(long marchID)
		{
				return AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((token) =>
				{
					// The owner in the path comes from AccountService.PlayerId, read when this
					// callback runs, not from the session token.
					return RestClient.PatchDeferred<MarchResponseObject>(ServiceId, String.Format(RecallMarchEndpoint, AccountService.PlayerId, marchID), null, null, token.RawToken);
				})
				.Catch<MarchResponseObject>(TaskScheduler, (ex) => {
					HandleRecallMarchError(ex, marchID);
					return null;
				});
		}

		/// <summary>
		/// Maps a recall failure to a RecallMarchStatus and always throws, with the march id
		/// included in the exception. Anything that is not an HttpProblemException becomes
		/// Unhandled, with the original kept as the inner exception.
		/// </summary>
		void HandleRecallMarchError(Exception exc, long marchId = 0) 
		{
			HttpProblemException e = exc as HttpProblemException;
			if (e == null) 
			{
				throw new GameException<RecallMarchStatus>(RecallMarchStatus.Unhandled, exc, marchId);
			}

			switch (e.HttpProblem.StatusCode) 
			{
				case HttpStatusCode.BadRequest:
					// A 400 is split by the server's error code, so ERROR_INVALID_OWNER gives
					// InvalidOwner; unknown codes fall back to Unhandled.
					switch (e.HttpProblem.ErrorCode) {
						case "ERROR_INVALID_MARCH_ID":
							throw new GameException<RecallMarchStatus>(RecallMarchStatus.InvalidMarchId, e, marchId);
						case "ERROR_INVALID_OWNER":
							throw new GameException<RecallMarchStatus>(RecallMarchStatus.InvalidOwner, e, marchId);
						default:
							throw new GameException<RecallMarchStatus>(RecallMarchStatus.Unhandled, e, marchId);
					}
					break;
				case HttpStatusCode.Forbidden:
					throw new GameException<RecallMarchStatus>(RecallMarchStatus.Forbidden, e, marchId);
				case HttpStatusCode.NotFound:
					throw new GameException<RecallMarchStatus>(RecallMarchStatus.MarchNotFound, e, marchId);
				case HttpStatusCode.InternalServerError:
					throw new GameException<RecallMarchStatus>(RecallMarchStatus.ServerError, e, marchId);
				// Unlisted statuses such as 409 become Unhandled, not ServerError.
				default:
					throw new GameException<RecallMarchStatus>(RecallMarchStatus.Unhandled, e, marchId);
			}
		}

		/// <summary>
		/// Maps a lookup failure to a GetMarchStatus and always throws. Only 400 and 404 are told
		/// apart, every other HTTP status (including 403 and 500) is reported as ServerError, and
		/// non-HTTP exceptions become Unhandled.
		/// </summary>
		void HandleGetMarchError(Exception exc, long marchId = 0)
		{
			HttpProblemException e = exc as HttpProblemException;
			if (e == null)
			{
				throw new GameException<GetMarchStatus>(GetMarchStatus.Unhandled, exc, marchId);
			}

			switch (e.HttpProblem.StatusCode) {
				case HttpStatusCode.BadRequest:
					throw new GameException<GetMarchStatus>(GetMarchStatus.InvalidMarchId, e, marchId);
				case HttpStatusCode.NotFound:
					throw new GameException<GetMarchStatus>(GetMarchStatus.MarchNotFound, e, marchId);
				default:
					throw new GameException<GetMarchStatus>(GetMarchStatus.ServerError, e, marchId);
			}
		}

		/// <param name="request">if logged in as a different player, pass in the session token to use instead of AccountService's current session token (used in PvE server to battle other players anonymously)</param>
		public IPromise<MarchCollectionResponse> GetMarchByOwnerDeferred(GetMarchByOwnerRequest request = null) 
		{
			// The request is optional; when one is given, it is sealed before the token callback
			// reads its sessionToken.
			if (request != null) {
				request.Seal();
			}
			return AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((token) =>
				{
					// An override token replaces the account token for both the player id in the
					// path and the raw token sent with the request, so the two always match. The
					// account token is still fetched first either way.
					var useToken = request != null && request.sessionToken != null ? request.sessionToken : token;
					var queryParams = new QueryParameterCollection();
					queryParams.Add("metadata", "1");
					return RestClient.GetDeferred<MarchCollectionResponse>(ServiceId, String.Format(GetMarchByOwnerEndpoint, useToken.PlayerId), queryParams, useToken.RawToken);
				})
				.Catch<MarchCollectionResponse>(TaskScheduler, (ex) => {
					// There is no march id here, so the exception carries the default of 0.
					HandleGetMarchError(ex);
					return null;
				});
		}

		/// <summary>
		/// Posts the request as the JSON body to /v1/player/{id}/march on march-validation, using
		/// the token's player id, and resolves with the parsed reply.
		/// </summary>
		public IPromise<CreateMarchResponse> CreateMarchDeferred(CreateMarchRequest request)
		{
			return AccountService.GetSessionTokenDeferred()
					.ThenWaitFor((sessionToken) =>
					{
						return RestClient.PostDeferred<CreateMarchResponse>(MarchValidationServiceId, String.Format("/v1/player/{0}/march", sessionToken.PlayerId), request, null, sessionToken.RawToken);
					})
					.Then(TaskScheduler, (response) =>
					{
						// The response is formatted through CreateMarchResponse.ToString.
						Log.Trace("got create march response [{0}]", response);

						// The inventory is applied to InventoryCache before the promise hands the
						// response to the caller.
						InventoryCache.UpdateInventory(response.inventory);

						return response;
					})
					.Catch<CreateMarchResponse>(TaskScheduler, (ex) => {
						HandleCreateMarchError(ex);
						return null;
					});
		}

		/// <summary>
		/// Rally counterpart of CreateMarchDeferred, with the same flow, inventory update and error
		/// mapping. It posts to /v1/player/{id}/rally, and the body also carries wait_time_seconds.
		/// </summary>
		public IPromise<CreateMarchResponse> CreateRallyDeferred(CreateRallyRequest request)
		{
			return AccountService.GetSessionTokenDeferred()
					.ThenWaitFor((sessionToken) =>
					{
						return RestClient.PostDeferred<CreateMarchResponse>(MarchValidationServiceId, String.Format("/v1/player/{0}/rally", sessionToken.PlayerId), request, null, sessionToken.RawToken);
					})
					.Then(TaskScheduler, (response) =>
					{
						Log.Trace("got create rally response [{0}]", response);

						InventoryCache.UpdateInventory(response.inventory);

						return response;
					})
					.Catch<CreateMarchResponse>(TaskScheduler, (ex) => {
						HandleCreateMarchError(ex);
						return null;
					});
		}

		/// <summary>
		/// Removes a march from a rally with a body-less POST to
		/// "/v1/march/{rallyID}/kick/{marchID}" on the march service, resolving with the raw REST
		/// response.
		/// </summary>
		public IPromise<IRestResponse> KickRallyMemberDeferred(long rallyID, long marchID)
		{
			return AccountService.GetSessionTokenDeferred()
					.ThenWaitFor((sessionToken) =>
					{
						return RestClient.PostDeferred(
							ServiceId, 
							String.Format(RallyKickEndpoint, rallyID, marchID), 
							null, 
							null, 
							sessionToken.RawToken);
					})
					.Then(TaskScheduler, (response) =>
					{
						Log.Trace("got kick rally response [{0}]", response);

						return response;
					})
					.Catch<IRestResponse>(TaskScheduler, (ex) => {
						// Every failure is absorbed here: the promise resolves with null instead
						// of rejecting, so callers must treat null as a failed kick.
						return null;
					});
		}

		/// <summary>
		/// Maps create, rally and join failures to a CreateMarchStatus and always throws, without a
		/// march id. Non-HTTP exceptions become Unhandled, and any HTTP failure whose status and
		/// code are not listed becomes InvalidMarchRequest.
		/// </summary>
		void HandleCreateMarchError(Exception genericException) {
			HttpProblemException e = genericException as HttpProblemException;
			if (e == null) {
				throw new GameException<CreateMarchStatus>(CreateMarchStatus.Unhandled, genericException);
			}

			switch (e.HttpProblem.StatusCode) {
				case HttpStatusCode.Forbidden:
					// Among 403 codes, only ERROR_NOT_ENOUGH_TROOPS gets its own status.
					switch (e.HttpProblem.ErrorCode) {
						case "ERROR_NOT_ENOUGH_TROOPS":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.NotEnoughTroops, e);
						default:
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.InvalidMarchRequest, e);
					}
					break;
				case HttpStatusCode.BadRequest:
					switch (e.HttpProblem.ErrorCode) {
						// Both limit codes share OverMarchLimit, and an empty loadout further down
						// is reported as NotEnoughTroops.
						case "ERROR_OVER_MARCH_LIMIT":
						case "ERROR_MARCH_LOADOUT_TOO_BIG":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.OverMarchLimit, e);
						case "ERROR_MARCH_LOADOUT_EMPTY":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.NotEnoughTroops, e);
						case "ERROR_INSUFFICIENT_STAMINA":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.InsufficientStamina, e);
						case "ERROR_TOO_LOW_LEVEL":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.TooLowLevel, e);
						case "ERROR_MONSTER_LEVEL_TOO_HIGH":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.MonsterLevelTooHigh, e);
						case "ERROR_TARGET_SHIELDED":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.TargetIsShielded, e);
						default:
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.InvalidMarchRequest, e);
					}
					break;
				// Status 429 (Too Many Requests) is matched through a numeric cast, and
				// ERROR_NO_BAG_AVAILABLE is reported as OverMarchLimit.
				case (HttpStatusCode)429:
					switch (e.HttpProblem.ErrorCode) {
						case "ERROR_NO_BAG_AVAILABLE":
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.OverMarchLimit, e);
						default:
							throw new GameException<CreateMarchStatus>(CreateMarchStatus.InvalidMarchRequest, e);
					}
					break;
				default:
					throw new GameException<CreateMarchStatus>(CreateMarchStatus.InvalidMarchRequest, e);
			}
		}

		/// <summary>
		/// Searches for marches inside a map rectangle, resolving with a MarchCollectionResponse or
		/// rejecting with a GameException&lt;SearchMarchState&gt;.
		/// </summary>
		public IPromise<MarchCollectionResponse> SearchMarchesDeferred(SearchMarchesRequest request)
		{
			request.Seal();
			// The query is built before the token is requested; for example, map 3 with a rect at
			// (10, 20) sized 5 by 4 gives map_id=3&x=10&y=20&w=5&h=4&metadata=1.
			QueryParameterCollection queryParams = new QueryParameterCollection();
			queryParams.Add("map_id", request.mapId.ToString());
			queryParams.Add("x", request.rect.X.ToString());
			queryParams.Add("y", request.rect.Y.ToString());
			queryParams.Add("w", request.rect.Width.ToString());
			queryParams.Add("h", request.rect.Height.ToString());
			queryParams.Add("metadata", "1");

			return AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((token) =>
				{
					return RestClient.GetDeferred<MarchCollectionResponse>(
						ServiceId,
						SearchMarchesEndpoint,
						queryParams,
						token.RawToken);
				})
				.Catch<MarchCollectionResponse>(TaskScheduler, (ex) => {
					// The as cast turns any non-HTTP exception into null, which HandleSearchError
					// reports as Unhandled.
					HandleSearchError(ex as HttpProblemException);
					return null;
				});
		}

		/// <summary>
		/// Public mapper for search failures that always throws: null input gives Unhandled, 400
		/// gives ClientError, and every other status falls through the switch to ServerError.
		/// </summary>
		public void HandleSearchError(HttpProblemException exc) 
		{
			if (exc == null) 
			{
				throw new GameException<SearchMarchState>(SearchMarchState.Unhandled, exc);
			}
			switch(exc.HttpProblem.StatusCode)
			{
				case HttpStatusCode.BadRequest:
					throw new GameException<SearchMarchState>(SearchMarchState.ClientError, exc);
			}

			throw new GameException<SearchMarchState>(SearchMarchState.ServerError, exc);
		}

		/// <summary>
		/// Joins an existing rally by PATCHing the request to /v1/rally/{rallyID} on
		/// march-validation, the same path that GetRallyDeferred reads. The body holds the tagged
		/// fields, including owner_id, while the rally id travels only in the path.
		/// </summary>
		public IPromise<CreateMarchResponse> JoinRallyDeferred(JoinRallyRequest request)
		{
			return AccountService.GetSessionTokenDeferred()
					.ThenWaitFor((sessionToken) =>
					{
						return RestClient.PatchDeferred<CreateMarchResponse>(MarchValidationServiceId, String.Format(GetRallyEndpoint, request.rallyID), request, null, sessionToken.RawToken);
					})
					.Then(TaskScheduler, (response) =>
					{
						Log.Trace("got join rally response [{0}]", response);

						// As with march creation, the returned inventory goes into InventoryCache
						// before the caller sees the reply; errors use the create-march mapping.
						InventoryCache.UpdateInventory(response.inventory);

						return response;
					})
					.Catch<CreateMarchResponse>(TaskScheduler, (ex) => {
						HandleCreateMarchError(ex);
						return null;
					});
		}
	}
}
