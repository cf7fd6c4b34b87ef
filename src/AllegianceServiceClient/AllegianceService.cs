/*
 * Client for the allegiance web service. Each public method gets a session token from the account
 * service, builds an endpoint path or query from its arguments or the token's player id, and sends
 * one REST call through the shared rest client under the "allegiance" service id. Offer, pledge
 * and player calls send failures to a private or public Handle...Error method. That method
 * rethrows a GameException carrying a status enum for that operation, chosen from the HTTP status
 * and the problem's error code. Chat, liege-search and feed-subscription calls use
 * CatchCommonErrorsDefault instead. Apart from the two services passed to the constructor, the
 * class holds no state.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Mgp.Accounts;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using FeedServiceClient;
using ServiceClients;

namespace AllegianceServiceClient {

	public class AllegianceService {

		/// <summary>
		/// Status carried by the GameException from HandleAcceptOfferError; Unhandled (0) also
		/// covers failures that are not HTTP problems.
		/// </summary>
		public enum AcceptOfferStatus
		{
			Unhandled = 0,
			OfferNotFound,                       // http.NotFound
			WillNotFit,                          // http.Conflict and error.ErrorWillNotFit
			NotEnoughSlots,                      // http.Conflict and error.ErrorNotEnoughSlots
			VassalAlreadyPledged,                // http.Conflict and error.ErrorVassalAlreadyPledged
		}

		/// <summary>
		/// Status carried by the GameException from HandleBreakPledgeError; only a 429 maps to
		/// anything other than Unhandled.
		/// </summary>
		public enum BreakPledgeStatus
		{
			Unhandled = 0,
			Cooldown,							 // http.TooManyRequests
		}

		/// <summary>
		/// Created and Accepted come back as promise values on success; every other member arrives
		/// only inside a GameException from HandleCreateOfferError.
		/// </summary>
		public enum CreateOfferStatus
		{
			Unhandled = 0,
			Created,							// http.Created
			Accepted, 							// http.NoContent
			CooldownError,                      // http.Conflict and error.ErrorCoolDown
			PlayerOnOtherMap,                   // http.Conflict and error.ErrorPlayerMap
			VassalAlreadyPledged,               // http.Conflict and error.ErrorVassalAlreadyPledged
			NotEnoughSlots,                     // http.Conflict and error.ErrorNotEnoughSlots
			MaxHeightExceeded,                  // http.Conflict and error.ErrorWillNotFit
		}

		/// <summary>
		/// Status carried by the GameException from HandleDeleteOfferError.
		/// </summary>
		public enum DeleteOfferStatus
		{
			Unhandled = 0,
			OfferNotFound,						// http.BadRequest and error.ErrorOfferNotFound
		}

		/// <summary>
		/// Status carried by the GameException from HandleGetOfferError.
		/// </summary>
		public enum GetOfferStatus
		{
			Unhandled = 0,
			PermissionDenied,                   // http.Forbidden
		}

		/// <summary>
		/// Status used by HandleGetPlayerError, which serves both GetPlayerDeferred and
		/// GetTagInfoDeferred.
		/// </summary>
		public enum GetPlayerStatus
		{
			Unhandled = 0,
			PlayerNotFound,                     // http.NotFound
		}

		/// <summary>
		/// Passed as the service name on every RestClient call in this class.
		/// </summary>
		public const string ServiceId = "allegiance";

		/// <summary>
		/// JSON body of the chat subscribe PUT, serialized with the single key command_id.
		/// </summary>
		private struct SubscribeRequest
		{
			[JsonProperty("command_id")]
			public Guid CommandID { get; set; }
		}

		/// <summary>
		/// Both services are set once in the constructor; AccountService is the only source of
		/// session tokens here.
		/// </summary>
		protected IAccountService AccountService { get; private set; }
		protected IRestClient RestClient { get; private set; }

		/// <summary>
		/// Templates take the vassal id as {0} and the liege id as {1}; accept, create and delete
		/// share one path and differ only by HTTP verb.
		/// </summary>
		private const string AcceptOfferEndpoint        = "/v1/offer/vassal/{0}/liege/{1}";     // HTTP PUT
		private const string CreateOfferEndpoint        = "/v1/offer/vassal/{0}/liege/{1}";     // HTTP POST
		private const string DeleteOfferEndpoint        = "/v1/offer/vassal/{0}/liege/{1}";     // HTTP DELETE
		private const string GetOfferEndpoint           = "/v1/offer/player/{0}";               // HTTP GET
		private const string BreakPledgeEndpoint		= "/v1/vassal/{0}/liege/{1}";			// HTTP DELETE
		private const string GetPlayerEndpoint			= "/v1/player/{0}";						// HTTP GET
		private const string SearchForLiegeEndpoint		= "/v1/liege/search";					// HTTP GET
		private const string GetTagEndpoint        		= "/v1/player/{0}/info";               	// HTTP GET

		/// <summary>
		/// Cast to HttpStatusCode in HandleBreakPledgeError so a 429 can appear as a switch case.
		/// </summary>
		private const int TOO_MANY_REQUESTS = 429;

		public AllegianceService(
			IAccountService accountService,
			IRestClient restClient) {

			this.AccountService = accountService;
			this.RestClient = restClient;
		}

		/// <summary>
		/// Wrapper used by most methods; ChatUnsubscribeDeferred and SearchForLiegeDeferred call
		/// AccountService directly, which does the same thing.
		/// </summary>
		protected IPromise<ISessionToken> GetSessionTokenDeferred()
		{
			return this.AccountService.GetSessionTokenDeferred();
		}

		public IPromise<CreateOfferStatus> CreateOfferDeferred(Guid vassalID, Guid liegeID, string type)
		{
			// Arguments are checked before the token is requested, so bad ids fail without a
			// network call.
			Guard.Argument.IsTrue(vassalID != Guid.Empty, "vassalID", "Non-empty value expected for vassalID.");
			Guard.Argument.IsTrue(liegeID != Guid.Empty, "liegeID", "Non-empty value expected for liegeID.");
			Guard.Argument.IsNotNullOrEmpty(type, "type");

			// The body is built and sealed once, outside the lambda, then captured for use when
			// the token arrives.
			var request = new CreateOfferRequest { type = type };
			request.Seal();

			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");

				var endpoint = string.Format(CreateOfferEndpoint, vassalID, liegeID);
				// Only the response status code is read; the body is ignored.
				return this.RestClient.PostDeferred(ServiceId, endpoint, request, authToken: token.RawToken).Then<IRestResponse, CreateOfferStatus>((IRestResponse response) =>
				{
					// 201 becomes Created and 204 becomes Accepted; any other success status
					// resolves to Unhandled as a value, not as an error.
					switch (response.StatusCode)
					{
						case System.Net.HttpStatusCode.Created :
						{
							return CreateOfferStatus.Created;
						}
						case System.Net.HttpStatusCode.NoContent :
						{
							return CreateOfferStatus.Accepted;
						}
					}
					return CreateOfferStatus.Unhandled;
				});
			})
				.Catch<CreateOfferStatus, Exception>((Exception ex) =>
			{
				// The handler throws on every path, so this return only gives the lambda its type.
				// For example, a 409 with ERROR_COOLDOWN reaches callers as
				// GameException<CreateOfferStatus> with CooldownError.
				this.HandleCreateOfferError(ex);
				return CreateOfferStatus.Unhandled;
			});
		}

		private void HandleCreateOfferError(Exception exc)
		{
			// A failure that is not an HTTP problem maps to Unhandled, and the original exception
			// is passed along with it.
			HttpProblemException pex = exc as HttpProblemException;
			if (pex == null) {
				throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.Unhandled, exc);
			}
			switch (pex.HttpProblem.StatusCode)
			{
				case System.Net.HttpStatusCode.Conflict :
				{
					// Only 409 responses are split by error code, matched exactly.
					// ERROR_WILL_NOT_FIT maps to MaxHeightExceeded here but to WillNotFit in
					// HandleAcceptOfferError.
					switch (pex.HttpProblem.ErrorCode)
					{
						case "ERROR_COOLDOWN":
						{
							throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.CooldownError, exc);
						}
						case "ERROR_PLAYER_MAP":
						{
							throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.PlayerOnOtherMap, exc);
						}
						case "ERROR_VASSAL_ALREADY_PLEDGED":
						{
							throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.VassalAlreadyPledged, exc);
						}
						case "ERROR_NOT_ENOUGH_SLOTS":
						{
							throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.NotEnoughSlots, exc);
						}
						case "ERROR_WILL_NOT_FIT":
						{
							throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.MaxHeightExceeded, exc);
						}
						default:
						{
							throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.Unhandled, exc);
						}
					}
				}
				default:
				{
					throw new GameShared.GameException<CreateOfferStatus>(CreateOfferStatus.Unhandled, exc);
				}
			}
		}

		public IPromise<OfferCollectionResponse> GetOffersDeferred(System.Guid playerId, string type = "", bool metadata = true)
		{
			Guard.Argument.IsTrue(playerId != Guid.Empty, "playerId", "Non-empty value expected for playerId.");

			// type defaults to an empty string and is added even when empty. metadata is sent as
			// bool.ToString(), so true goes out as "True".
			QueryParameterCollection queryParams = new QueryParameterCollection {
				{"type", type},
			};
			queryParams.Add("metadata", metadata.ToString());

			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");

				var endpoint = string.Format(GetOfferEndpoint, playerId);
				return this.RestClient.GetDeferred<OfferCollectionResponse>(
					serviceName: ServiceId,
					endpointPath: endpoint,
					query: queryParams,
					authToken: token.RawToken,
					retryPolicyOverride: null);
			})
			.Catch<OfferCollectionResponse>((Exception ex) =>
			{
				// The handler always throws; a 403 reaches callers as PermissionDenied, anything
				// else as Unhandled.
				this.HandleGetOfferError(ex);
				return null;
			});
		}

		private void HandleGetOfferError(Exception exc)
		{
			HttpProblemException pex = exc as HttpProblemException;
			if (pex == null) {
				throw new GameShared.GameException<GetOfferStatus>(GetOfferStatus.Unhandled, exc);
			}
			switch (pex.HttpProblem.StatusCode)
			{
				case System.Net.HttpStatusCode.Forbidden :
				{
					throw new GameShared.GameException<GetOfferStatus>(GetOfferStatus.PermissionDenied, pex);
				}
				default:
				{
					throw new GameShared.GameException<GetOfferStatus>(GetOfferStatus.Unhandled, pex);
				}
			}
		}

		public IPromise<IRestResponse> BreakPledgeDeferred(Guid vassalID, Guid liegeID)
		{
			Guard.Argument.IsTrue(vassalID != Guid.Empty, "vassalID", "Non-empty value expected for vassalID.");
			Guard.Argument.IsTrue(liegeID  != Guid.Empty, "liegeID", "Non-empty value expected for liegeID.");

			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");

				var endpoint = string.Format(BreakPledgeEndpoint, vassalID, liegeID);
				// DELETE with no body and no query; the promise resolves to the raw IRestResponse.
				return this.RestClient.DeleteDeferred(ServiceId, endpoint, null, null, token.RawToken);
			})
			.Catch<IRestResponse>((Exception ex) =>
			{
				// The handler always throws; a 429 from the server becomes Cooldown.
				this.HandleBreakPledgeError(ex);
				return null;
			});
		}

		public void HandleBreakPledgeError(Exception exc)
		{
			HttpProblemException pex = exc as HttpProblemException;
			if (pex == null) {
				throw new GameShared.GameException<BreakPledgeStatus>(BreakPledgeStatus.Unhandled, exc);
			}
			switch (pex.HttpProblem.StatusCode)
			{
				// The int constant is cast because the case label needs an HttpStatusCode value.
				case (System.Net.HttpStatusCode)TOO_MANY_REQUESTS :
				{
					throw new GameShared.GameException<BreakPledgeStatus>(BreakPledgeStatus.Cooldown, exc);
				}
				default:
				{
					throw new GameShared.GameException<BreakPledgeStatus>(BreakPledgeStatus.Unhandled, exc);
				}
			}
		}

		public IPromise<IRestResponse> DeleteOfferDeferred(Guid vassalID, Guid liegeID)
		{
			Guard.Argument.IsTrue(vassalID != Guid.Empty, "vassalID", "Non-empty value expected for vassalID.");
			Guard.Argument.IsTrue(liegeID != Guid.Empty, "liegeID", "Non-empty value expected for liegeID.");

			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");

				// This literal has the same shape as DeleteOfferEndpoint: vassal id, then liege
				// id.
				var endpoint = string.Format("/v1/offer/vassal/{0}/liege/{1}", vassalID, liegeID);
				return this.RestClient.DeleteDeferred(ServiceId, endpoint, null, null, token.RawToken);
			})
			.Catch<IRestResponse>((Exception ex) =>
			{
				// The handler always throws, so callers see a GameException<DeleteOfferStatus>,
				// never this null.
				this.HandleDeleteOfferError(ex);
				return null;
			});
		}

		/// <summary>
		/// A 400 with ERROR_OFFER_NOT_FOUND throws OfferNotFound; every other failure throws
		/// Unhandled.
		/// </summary>
		private void HandleDeleteOfferError(Exception exc)
		{
			HttpProblemException pex = exc as HttpProblemException;
			if (pex == null) {
				throw new GameShared.GameException<DeleteOfferStatus>(DeleteOfferStatus.Unhandled, exc);
			}
			switch (pex.HttpProblem.StatusCode)
			{
				case System.Net.HttpStatusCode.BadRequest :
				{
					switch (pex.HttpProblem.ErrorCode)
					{
						case "ERROR_OFFER_NOT_FOUND":
						{
							throw new GameShared.GameException<DeleteOfferStatus>(DeleteOfferStatus.OfferNotFound, exc);
						}
					}
					break;
				}
			}
			throw new GameShared.GameException<DeleteOfferStatus>(DeleteOfferStatus.Unhandled, exc);
		}

		public IPromise<IRestResponse> AcceptOfferDeferred(Guid vassalID, Guid liegeID)
		{
			Guard.Argument.IsTrue(vassalID != Guid.Empty, "vassalID", "Non-empty value expected for vassalID.");
			Guard.Argument.IsTrue(liegeID != Guid.Empty, "liegeID", "Non-empty value expected for liegeID.");

			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");

				var endpoint = string.Format("/v1/offer/vassal/{0}/liege/{1}", vassalID, liegeID);
				// PUT with a null body and query; the path alone identifies the offer.
				return this.RestClient.PutDeferred(ServiceId, endpoint, null, null, token.RawToken);
			})
				.Catch<IRestResponse>((Exception ex) =>
			{
				// The handler always throws; for example, a 404 becomes OfferNotFound.
				this.HandleAcceptOfferError(ex);
				return null;
			});
		}

		/// <summary>
		/// A 409 whose error code is not listed maps to Unhandled, like any other status.
		/// </summary>
		private void HandleAcceptOfferError(Exception exc)
		{
			HttpProblemException pex = exc as HttpProblemException;
			if (pex == null) {
				throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.Unhandled, exc);
			}
			switch (pex.HttpProblem.StatusCode)
			{
				case System.Net.HttpStatusCode.NotFound :
				{
					throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.OfferNotFound, exc);
				}
				case System.Net.HttpStatusCode.Conflict :
				{
					switch (pex.HttpProblem.ErrorCode)
					{
						case "ERROR_WILL_NOT_FIT":
						{
							throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.WillNotFit, exc);
						}
						case "ERROR_NOT_ENOUGH_SLOTS":
						{
							throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.NotEnoughSlots, exc);
						}
						case "ERROR_VASSAL_ALREADY_PLEDGED":
						{
							throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.VassalAlreadyPledged, exc);
						}
					}
					throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.Unhandled, exc);
				}
				default:
				{
					throw new GameShared.GameException<AcceptOfferStatus>(AcceptOfferStatus.Unhandled, exc);
				}
			}
		}

		public IPromise<GetTagResponse> GetTagInfoDeferred()
		{
			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");
				// The player id comes from the session token, not from an argument, so this reads
				// the signed-in player's own info.
				var endpoint = string.Format(GetTagEndpoint, token.PlayerId);
				return this.RestClient.GetDeferred<GetTagResponse>(ServiceId, endpoint, authToken: token.RawToken);
			})
			.Catch<GetTagResponse>((Exception ex) =>
			{
				// Errors go through the player handler, so rejections carry GetPlayerStatus; a 404
				// gives PlayerNotFound.
				this.HandleGetPlayerError(ex);
				return null;
			});
		}

		public IPromise<GetPlayerResponse> GetPlayerDeferred(Guid playerID, bool getVassals, bool metadata = true)
		{
			Guard.Argument.IsTrue(playerID != Guid.Empty, "playerID", "Non-empty value expected for playerID.");

			return this.GetSessionTokenDeferred().ThenWaitFor((ISessionToken token) =>
			{
				Guard.Argument.IsNotNull(token, "token");

				var endpoint = string.Format(GetPlayerEndpoint, playerID);
				// The query is built inside the lambda. getVassals = false sends vassals=False;
				// metadata defaults to "True".
				var queryParams = new QueryParameterCollection {
					{"vassals", getVassals.ToString()},
				};
				queryParams.Add("metadata", metadata.ToString());

				return this.RestClient.GetDeferred<GetPlayerResponse>(
					serviceName: ServiceId,
					endpointPath: endpoint,
					query: queryParams,
					authToken: token.RawToken);
			})
			.Catch<GetPlayerResponse>((Exception ex) =>
			{
				this.HandleGetPlayerError(ex);
				return null;
			});
		}

		private void HandleGetPlayerError(Exception exc)
		{
			HttpProblemException pex = exc as HttpProblemException;
			if (pex == null) {
				throw new GameShared.GameException<GetPlayerStatus>(GetPlayerStatus.Unhandled, exc);
			}
			switch (pex.HttpProblem.StatusCode)
			{
				case System.Net.HttpStatusCode.NotFound :
				{
					throw new GameShared.GameException<GetPlayerStatus>(GetPlayerStatus.PlayerNotFound, exc);
				}
				default:
				{
					throw new GameShared.GameException<GetPlayerStatus>(GetPlayerStatus.Unhandled, exc);
				}
			}
		}

		public IPromise ChatSubscribeDeferred(Guid commandID)
		{
			// Errors go to CatchCommonErrorsDefault rather than a typed handler. ToTypeless drops
			// the response, so callers learn only completion or failure.
			return this.GetSessionTokenDeferred()
				.ThenWaitFor((ISessionToken sessionToken) =>
				{
					Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					SubscribeRequest request = new SubscribeRequest
					{
						CommandID = commandID,
					};

					// Subscribes the session's own player; commandID travels in the JSON body as
					// command_id.
					return this.RestClient.PutDeferred(ServiceId, "v1/chat/player/" + sessionToken.PlayerId, request, authToken: sessionToken.RawToken);
				})
				.CatchCommonErrorsDefault()
				.ToTypeless();
		}

		public IPromise<IRestResponse> ChatUnsubscribeDeferred(Guid commandID)
		{
			// Unlike ChatSubscribeDeferred, the promise keeps its IRestResponse type.
			return this.AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((ISessionToken sessionToken) =>
				{
					Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// This DELETE sends no body, so the command id goes in the query string under
					// command_id.
					var queryStringParams = new QueryParameterCollection()
					{
						{"command_id", commandID.ToString()},
					};

					return this.RestClient.DeleteDeferred(ServiceId, "v1/chat/player/" + sessionToken.PlayerId, null, queryStringParams, sessionToken.RawToken);
				})
				.CatchCommonErrorsDefault();
		}

		public IPromise<LiegeSearchCollectionResponse> SearchForLiegeDeferred(long mapId)
		{
			return this.AccountService.GetSessionTokenDeferred()
				.ThenWaitFor((ISessionToken sessionToken) =>
				{
					Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// metadata is always "True"; a mapId of 42 is sent as map_id=42.
					var queryParams = new QueryParameterCollection
					{
						{"metadata", true.ToString()},
					};
					queryParams.Add("map_id", mapId.ToString());

					// Fixed endpoint with no player id in the path; the token only authorises the
					// call.
					return this.RestClient.GetDeferred<LiegeSearchCollectionResponse>(
						serviceName: ServiceId,
						endpointPath: SearchForLiegeEndpoint,
						query: queryParams,
						authToken: sessionToken.RawToken);
				})
				.CatchCommonErrorsDefault();
		}

		public IPromise GlobalSubscribeDeferred(Guid commandID, List<string> categories)
		{
			return this.GetSessionTokenDeferred()
				.ThenWaitFor((ISessionToken sessionToken) =>
				{
					Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// categories are passed as given, and the third constructor argument is null.
					FeedSubscriptionRequest request = new FeedSubscriptionRequest(commandID, categories, null);
					return this.RestClient.PutDeferred(ServiceId, "v1/player/" + sessionToken.PlayerId + "/subscription/global", request, authToken: sessionToken.RawToken);
				})
				.CatchCommonErrorsDefault()
				.ToTypeless();
		}

		/// <summary>
		/// Same as GlobalSubscribeDeferred except for the liege path suffix.
		/// </summary>
		public IPromise LiegeSubscribeDeferred(Guid commandID, List<string> categories)
		{
			return this.GetSessionTokenDeferred()
				.ThenWaitFor((ISessionToken sessionToken) =>
				{
					Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					FeedSubscriptionRequest request = new FeedSubscriptionRequest(commandID, categories, null);
					return this.RestClient.PutDeferred(ServiceId, "v1/player/" + sessionToken.PlayerId + "/subscription/liege", request, authToken: sessionToken.RawToken);
				})
				.CatchCommonErrorsDefault()
				.ToTypeless();
		}

		/// <summary>
		/// Same as GlobalSubscribeDeferred except for the vassal path suffix.
		/// </summary>
		public IPromise VassalSubscribeDeferred(Guid commandID, List<string> categories)
		{
			return this.GetSessionTokenDeferred()
				.ThenWaitFor((ISessionToken sessionToken) =>
				{
					Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					FeedSubscriptionRequest request = new FeedSubscriptionRequest(commandID, categories, null);
					return this.RestClient.PutDeferred(ServiceId, "v1/player/" + sessionToken.PlayerId + "/subscription/vassal", request, authToken: sessionToken.RawToken);
				})
				.CatchCommonErrorsDefault()
				.ToTypeless();
		}
		
	}
}
