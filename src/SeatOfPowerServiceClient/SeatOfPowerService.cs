/*
 * Client for the seats-of-power service: it reads seat data for a map or for one map region,
 * abdicates a player from a seat, and grants or removes titles. Every call first resolves a
 * session token from the account service. It then issues a REST request on the "seats-of-power"
 * service with the token's raw value. Request objects are built before the token arrives and are
 * captured by the continuation. Collection, abdication and title failures each go to a matching
 * Handle...Error method, which turns the HTTP problem error code into a GameException carrying a
 * status from the matching enum. The world-map call instead logs the error and yields an empty
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using GameShared;
using GameShared.Map;
using ServiceClients.SeatOfPower.Requests;
using GameShared.Player;

namespace SeatOfPowerServiceClient
{
	/// <summary>
	/// Service that handles communicating with the seat of power service.
	/// </summary>
	public class SeatOfPowerService
	{
		/// <summary>
		/// The mapped service name of the service.
		/// </summary>
		public const string ServiceId = "seats-of-power";

		/// <summary>
		/// Endpoint for getting information about a map
		/// </summary>
		private const string GetMapEndpoint = "/v1/static/world/{0}/{1}";

		/// <summary>
		/// Logger.
		/// </summary>
		protected ILogger Log { get; private set; }

		/// <summary>
		/// Account Service.
		/// </summary>
		protected IAccountService AccountService { get; private set; }

		/// <summary>
		/// RESTClient used to connect to endpoints.
		/// </summary>
		protected IRestClient RestClient { get; private set; }

		/// <summary>
		/// Statuses carried by the GameException that HandleGetCollectionError throws:
		/// ERROR_CLIENT, ERROR_INVALID_CREDENTIALS, ERROR_SEAT_NOT_FOUND and ERROR_SERVER map to
		/// the first four, and anything else maps to UnknownError.
		/// </summary>
		public enum GetCollectionStatus
		{
			InvalidParams,
			InvalidCredentials,
			SeatNotFound,
			ServerError,		//Server is either unreachable/WebAPI not behaving as intended
			UnknownError
		}

		/// <summary>
		/// Success comes from a Created or NoContent reply; SeatNotFound and UnknownError arrive in
		/// the GameException thrown by HandleAbdicationError.
		/// </summary>
		public enum AbdicateStatus
		{
			SeatNotFound,
			UnknownError,
			Success
		};

		/// <summary>
		/// Success comes from the PUT response status, and the error values come from the codes
		/// mapped in HandleSetTitleError.
		/// </summary>
		public enum SetTitleStatus
		{
			Success,
			CannotGrantTitle,
			PermissionDenied,
			AlreadyTitled,
			SeatNotFound,
			TitleNotFound,
			TitleOnCooldown,
			InvalidTitle,
			InvalidClaims,
			ServerError,		//Server is either unreachable/WebAPI not behaving as intended
			ClientError,		//Scenario should never happen, bug in our system
			UnknownError		//different from Server or Client Errors
		};

		/// <summary>
		/// Success comes from the DELETE response status, and the error values come from the codes
		/// mapped in HandleRemoveTitleError.
		/// </summary>
		public enum RemoveTitleStatus
		{
			Success,
			InvalidClaims,
			InvalidCredentials,
			PermissionDenied,
			SeatNotFound,
			TitleNotFound,
			ServerError,		//Server is either unreachable/WebAPI not behaving as intended
			ClientError,		//Scenario should never happen, bug in our system
			UnknownError		//different from Server or Client Errors
		};
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SeatOfPowerService"/> class.
		/// </summary>
		/// <param name='logManager'>
		/// Log manager.
		/// </param>
		/// <param name='accountService'>
		/// Account service.
		/// </param>
		/// <param name='restClient'>
		/// Rest client.
		/// </param>
		public SeatOfPowerService(ILogManager logManager, IAccountService accountService, IRestClient restClient)
		{
			Log = logManager.GetLogger<SeatOfPowerService>();

			AccountService = accountService;
			RestClient = restClient;
		}

		/// <summary>
		/// Each public call obtains its session token here; it is protected, so derived classes can
		/// reach it.
		/// </summary>
		protected Turbine.Threading.Deferrable.IPromise<ISessionToken> GetSessionTokenDeferred ()
		{
			return AccountService.GetSessionTokenDeferred();
		}

		public Turbine.Threading.Deferrable.IPromise<SeatOfPowerCollectionResponse> GetSeatsOfPowerDeferred(long mapID, IEnumerable<DataID> seatsToQuery = null, Guid? playerId = null, string game = null)
		{
			// With neither a seat list nor a player given, the query falls back to every seat ID
			// in the static SeatOfPowerTable, so an unfiltered call asks for all seats by ID
			// rather than sending no filter.
			if (seatsToQuery == null && playerId == null)
			{
				seatsToQuery = GetAllSeatIDs();
			}

			// Metadata = true makes GetParams add metadata=1, and the response's OnDeserialized
			// then copies that metadata set onto every seat.
			GetCollectionRequest request = new GetCollectionRequest()
			{
				Game = game,
				MapID = mapID,
				Seats = seatsToQuery,
				Metadata = true,
			};

			// PlayerId is left at Guid.Empty unless a player is given, and GetParams omits
			// owner_id for Guid.Empty.
			if (playerId != null)
			{
				request.PlayerId = (Guid)playerId;
			}
			
			return GetSessionTokenDeferred()
				.ThenWaitFor(sessionToken =>
				{
					// A null token fails this step at the guard instead of sending a request
					// without credentials.
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// Example: mapID 12 with no seats or player gives the path v1/location and the
					// query map_id=12, metadata=1, plus seats set to the comma-separated wrapped
					// IDs of every seat.
					return RestClient.GetDeferred<SeatOfPowerCollectionResponse>(ServiceId, request.Path, request.GetParams(), sessionToken.RawToken);
				})
				.Catch((ex)=>
				{
					// HandleGetCollectionError throws on every path, so the failure leaves this
					// handler as a GameException<GetCollectionStatus> rather than as the raw
					// exception.
					HandleGetCollectionError(ex);
					return null;
				});
		}

		/// <summary>
		/// Used only when a collection query has neither seats nor a player to filter by.
		/// </summary>
		private IEnumerable<DataID> GetAllSeatIDs()
		{
			return StaticDataProvider.Get<SeatOfPowerTable>().GetIDs();
		}

		/// <summary>
		/// Abdicates an army from the specified seat of power.
		/// </summary>
		/// <returns>The abdication status.</returns>
		/// <param name="playerID">Player ID.</param>
		/// <param name="mapID">Map ID.</param>
		/// <param name="seatNodeDef">Seat node definition.</param>
		/// <param name="seatID">Seat ID.</param>
		/// <param name="game">Game.</param>
		public Turbine.Threading.Deferrable.IPromise<AbdicateStatus> AbdicateFromSeatDeferred(Guid playerID, long mapID, long seatNodeDef, long seatID, string game = null)
		{
			// The body is the AbdicationObject, while the player ID goes in the path and the game,
			// if set, goes in the query.
			AbdicationRequest request = new AbdicationRequest(playerID, game)
			{
				Abdication = new AbdicationObject(mapID, seatNodeDef, seatID),
			};

			return GetSessionTokenDeferred()
				.ThenWaitFor(sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");
					
					return RestClient.PostDeferred(ServiceId, request.Path, request.Abdication, request.GetParams(), sessionToken.RawToken).Then((response) =>
						{
							// Created and NoContent both count as success; any other status that
							// reaches here, such as 200 OK, yields UnknownError.
							switch (response.StatusCode)
							{
								case System.Net.HttpStatusCode.Created:
								case System.Net.HttpStatusCode.NoContent:
									return AbdicateStatus.Success;
							}
					
							return AbdicateStatus.UnknownError;
						}
					);
				}).Catch<AbdicateStatus, Exception>((ex)=>
				{
					// Non-HTTP-problem exceptions, and every error code other than
					// ERROR_SEAT_NOT_FOUND, surface as UnknownError in the thrown GameException.
					HandleAbdicationError(ex);
					return AbdicateStatus.UnknownError;	
				});
		}

		public Turbine.Threading.Deferrable.IPromise<GetWorldMapInfoResponse> GetWorldMapInfoDeferred(int x, int y)
		{
			return GetSessionTokenDeferred().ThenWaitFor((sessionToken) =>
			{
				Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

				// Example: x = 3 and y = 7 give /v1/static/world/3/7. The path is formatted
				// directly instead of coming from a request object, and no query parameters are
				// sent.
				string endpoint = string.Format(
					GetMapEndpoint,
					x,
					y
				);

				return RestClient.GetDeferred<GetWorldMapInfoResponse>(ServiceId, endpoint, null, sessionToken.RawToken);
			}).Catch((exc) =>
			{
				// A failure here is logged and absorbed. The caller receives a new response whose
				// SeatsOfPower list is empty, so it looks the same as a region with no seats.
				ErrorHandler.GameServerError(Log, exc, "request world map info for location {0}, {1}", x, y);
				return new GetWorldMapInfoResponse();
			});
		}

		/// <summary>
		/// Sets the title.
		/// </summary>
		/// <returns>The title.</returns>
		/// <param name="playerId">Player ID.</param>
		/// <param name="titleId">Title ID.</param>
		/// <param name="seatOfPowerId">seat of power ID.</param>
		public Turbine.Threading.Deferrable.IPromise<SetTitleStatus> SetTitleDeferred(Guid playerId, DataID titleId, DataID seatOfPowerId)
		{
			SetTitleRequest request = new SetTitleRequest(playerId, null)
			{
				PlayerID = playerId,
				TitleID = titleId,
				SeatOfPowerID = seatOfPowerId
			};

			return GetSessionTokenDeferred()
				.ThenWaitFor(sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// Only 204 NoContent maps to Success. The PUT body comes from
					// request.GetBody(), whereas abdication posts a property of its request.
					return RestClient.PutDeferred(ServiceId, request.Path, request.GetBody(), request.GetParams(), sessionToken.RawToken).Then((response) =>
						{
							switch (response.StatusCode)
							{
								case System.Net.HttpStatusCode.NoContent:
									return SetTitleStatus.Success;
							}

							return SetTitleStatus.UnknownError;
						}
					);
				}).Catch<SetTitleStatus, Exception>((ex)=>
				{
					// HandleSetTitleError throws on every path, so the failure surfaces as a
					// GameException<SetTitleStatus>.
					HandleSetTitleError(ex);
					return SetTitleStatus.UnknownError;	
				});
		}

		private void HandleSetTitleError(Exception ex)
		{
			// An exception that is not an HttpProblemException has no error code to inspect, so it
			// becomes UnknownError; the original exception is passed along with each status.
			HttpProblemException httpException = ex as HttpProblemException;
			if (null == httpException)
			{
				throw new GameException<SetTitleStatus>(SetTitleStatus.UnknownError, ex);
			}

			switch (httpException.HttpProblem.ErrorCode)
			{
				case "ERROR_CLIENT":
					throw new GameException<SetTitleStatus>(SetTitleStatus.ClientError, ex);

				case "ERROR_INVALID_CLAIMS":
					throw new GameException<SetTitleStatus>(SetTitleStatus.InvalidClaims, ex);

				// Both ERROR_INVALID_CREDENTIALS and ERROR_PERMISSION_DENIED map to
				// PermissionDenied here, while the title-removal mapping keeps InvalidCredentials
				// separate.
				case "ERROR_INVALID_CREDENTIALS":
					throw new GameException<SetTitleStatus>(SetTitleStatus.PermissionDenied, ex);

				case "ERROR_INVLAID_TITLE_GRAND":
					throw new GameException<SetTitleStatus>(SetTitleStatus.InvalidTitle, ex);

				case "ERROR_PERMISSION_DENIED":
					throw new GameException<SetTitleStatus>(SetTitleStatus.PermissionDenied, ex);

				case "ERROR_ALREADY_TITLED":
					throw new GameException<SetTitleStatus>(SetTitleStatus.AlreadyTitled, ex);

				case "ERROR_SEAT_NOT_FOUND":
					throw new GameException<SetTitleStatus>(SetTitleStatus.SeatNotFound, ex);

				case "ERROR_TITLE_NOT_FOUND":
					throw new GameException<SetTitleStatus>(SetTitleStatus.TitleNotFound, ex);

				case "ERROR_TITLE_COOLDOWN":
					throw new GameException<SetTitleStatus>(SetTitleStatus.TitleOnCooldown, ex);

				case "ERROR_SERVER":
					throw new GameException<SetTitleStatus>(SetTitleStatus.ServerError, ex);
			}

			// An error code not listed above, including a null one, ends here as UnknownError.
			throw new GameException<SetTitleStatus>(SetTitleStatus.UnknownError, ex);
		}

		/// <summary>
		/// Removes the title.
		/// </summary>
		/// <returns>The title.</returns>
		/// <param name="playerId">Player ID.</param>
		/// <param name="titleId">Title ID.</param>
		/// <param name="seatOfPowerId">seat of power ID.</param>
		public Turbine.Threading.Deferrable.IPromise<RemoveTitleStatus> RemoveTitleDeferred(Guid playerId, DataID titleId, DataID seatOfPowerId)
		{
			RemoveTitleRequest request = new RemoveTitleRequest(playerId, null)
				{
					PlayerID = playerId,
					TitleID = titleId,
					SeatOfPowerID = seatOfPowerId
				};

			return GetSessionTokenDeferred()
				.ThenWaitFor(sessionToken =>
				{
					Turbine.Guard.Argument.IsNotNull(sessionToken, "sessionToken");

					// The DELETE is sent with a null body, so only the request's path and
					// parameters go with it.
					return RestClient.DeleteDeferred(ServiceId, request.Path, null, request.GetParams(), sessionToken.RawToken).Then((response) =>
						{
							switch (response.StatusCode)
							{
								case System.Net.HttpStatusCode.NoContent:
									return RemoveTitleStatus.Success;
							}

							return RemoveTitleStatus.UnknownError;
						}
					);
				}).Catch<RemoveTitleStatus, Exception>((ex)=>
				{
					// HandleRemoveTitleError throws on every path, so the failure surfaces as a
					// GameException<RemoveTitleStatus>.
					HandleRemoveTitleError(ex);
					return RemoveTitleStatus.UnknownError;
				});
		}

		private void HandleRemoveTitleError(Exception ex)
		{
			HttpProblemException httpException = ex as HttpProblemException;
			if (null == httpException)
			{
				throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.UnknownError, ex);
			}

			// Same scheme as the title-grant mapping, but with its own InvalidCredentials status
			// and without the title-grant or cooldown codes.
			switch (httpException.HttpProblem.ErrorCode)
			{
				case "ERROR_CLIENT":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.ClientError, ex);

				case "ERROR_INVALID_CLAIMS":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.InvalidClaims, ex);

				case "ERROR_INVALID_CREDENTIALS":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.InvalidCredentials, ex);

				case "ERROR_PERMISSION_DENIED":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.PermissionDenied, ex);

				case "ERROR_SEAT_NOT_FOUND":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.SeatNotFound, ex);

				case "ERROR_TITLE_NOT_FOUND":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.TitleNotFound, ex);

				case "ERROR_SERVER":
					throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.ServerError, ex);
			}
			
			throw new GameException<RemoveTitleStatus>(RemoveTitleStatus.UnknownError, ex);
		}
	
		private void HandleAbdicationError(Exception ex)
		{
			HttpProblemException httpException = ex as HttpProblemException;
			if (null == httpException)
			{
				throw new GameException<AbdicateStatus>(AbdicateStatus.UnknownError, ex);
			}

			// Only ERROR_SEAT_NOT_FOUND has a status of its own, because AbdicateStatus has no
			// values for client, server or credential errors.
			switch (httpException.HttpProblem.ErrorCode)
			{
				case "ERROR_SEAT_NOT_FOUND":
					throw new GameException<AbdicateStatus>(AbdicateStatus.SeatNotFound, ex);
			}
			
			throw new GameException<AbdicateStatus>(AbdicateStatus.UnknownError, ex);

		}

		private void HandleGetCollectionError(Exception ex)
		{
			HttpProblemException httpException = ex as HttpProblemException;
			if (null == httpException)
			{
				throw new GameException<GetCollectionStatus>(GetCollectionStatus.UnknownError, ex);
			}

			// ERROR_CLIENT is reported as InvalidParams, and a code not listed falls through to
			// UnknownError below.
			switch (httpException.HttpProblem.ErrorCode)
			{
				case "ERROR_CLIENT":
					throw new GameException<GetCollectionStatus>(GetCollectionStatus.InvalidParams, ex);

				case "ERROR_INVALID_CREDENTIALS":
					throw new GameException<GetCollectionStatus>(GetCollectionStatus.InvalidCredentials, ex);

				case "ERROR_SEAT_NOT_FOUND":
					throw new GameException<GetCollectionStatus>(GetCollectionStatus.SeatNotFound, ex);
			
				case "ERROR_SERVER":
					throw new GameException<GetCollectionStatus>(GetCollectionStatus.ServerError, ex);
			}
			
			throw new GameException<GetCollectionStatus>(GetCollectionStatus.UnknownError, ex);
		}
	}
}
