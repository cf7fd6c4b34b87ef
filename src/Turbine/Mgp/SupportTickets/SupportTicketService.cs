/*
 * Calls the remote support ticket service over HTTP through four deferred operations: creating a
 * ticket, fetching a player's last ticket, fetching contact details for a region, and fetching the
 * request schema. Each operation first waits for a session token from the account service. It then
 * resolves a relative endpoint against the "supportticket" location, sends the request with the
 * raw token in the Authorization header, and deserializes the JSON response. Any failure goes
 * through the base class's GetMgpServiceError, and every branch of the handler rethrows it as a
 * SupportTicketException. The message is chosen by HTTP status and error code, and the original
 * exception is kept as the inner one.
 */
namespace Turbine.Mgp.SupportTickets
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;

	using Turbine.ComponentModel;
	using Turbine.Json;
	using Turbine.Logging;
	using Turbine.Mgp.Accounts;
	using Turbine.Net;
	using Turbine.Threading.Deferrable;

	/// <summary>
	/// The support ticket service allows for the creation of trouble tickets for tracking problems that users are experiencing when playing a game.
	/// </summary>
	public class SupportTicketService : MgpService, ISupportTicketService
	{
		//request constants
		private const string RequestedByHeader = "X-Requested-By";
		/// <summary>
		/// Carries the session token's raw value. The X-Requested-By header, which carries the
		/// player id, is sent only by create and get-last.
		/// </summary>
		private const string AuthorizationHeader = "Authorization";

		//endpoint constants
		private const string CreateTicketEndpoint = "v1/ticket";
		/// <summary>
		/// Shares its path with the create endpoint. Get-last differs by using GET and by appending
		/// the player id.
		/// </summary>
		private const string GetTicketEndpoint = "v1/ticket";
		private const string GetTicketSchemaEndpoint = "v1/ticket/schema";
		private const string GetContactDetailsEndpoint = "v1/contact";

		//common constants
		private const string GameProperty = "game";

        /// <summary>
        /// The gets the options for this service.
        /// </summary>
        /// <value>The options for this service.</value>
        public SupportTicketServiceOptions Options
        {
            get;
        }

		/// <summary>
		/// Gets the account service.
		/// </summary>
		/// <value>The account service.</value>
		protected IAccountService AccountService { get; }

		/// <summary>
		/// Looked up on each access, not cached. Relative endpoints are combined with it using new
		/// Uri(base, relative), so a base path without a trailing slash loses its last segment.
		/// </summary>
		protected Uri SupportTicketServiceLocation => this.ServiceLocator["supportticket"];

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="options">The service options.</param>
		/// <param name="logManager">The log manager.</param>
		/// <param name="webRequestFactory">The web request factory used to create web requests.</param>
		/// <param name="serviceLocator">The service locator.</param>
		/// <param name="accountService">The account service.</param>
		public SupportTicketService(SupportTicketServiceOptions options, ILogManager logManager, IWebRequestFactory webRequestFactory, IMgpServiceLocator serviceLocator, IAccountService accountService)
			: base(options, logManager, webRequestFactory, serviceLocator)
		{
			Turbine.Guard.Argument.IsNotNull(options, nameof(options));
			Turbine.Guard.Argument.IsNotNull(accountService, nameof(accountService));

            // Kept so that create and get-last can send the Game value from the options.
            this.Options = options;
			this.AccountService = accountService;
		}

		/// <summary>
		/// Creates a ticket deferred.
		/// </summary>
		/// <returns>The promote support ticket instance with reference number.</returns>
		public IPromise<SupportTicket> CreateTicketDeferred(SupportRequest supportRequest)
		{
			Guard.Argument.IsNotNull(supportRequest, nameof(supportRequest));

			// The rest of the chain works on a clone that is sealed here. The body, written later
			// once the request stream is ready, therefore reflects the request as it was at call
			// time and not later edits to the caller's instance.
			supportRequest = supportRequest.SafeClone();
			supportRequest.Seal();

			// Captured by the lambdas below. It is assigned in the token step and used again to
			// read the response after the body is written, so the steps must run in this order.
			IWebRequest webRequest = null;
			return Deferred.StartWaitFor(() => this.AccountService.GetSessionTokenDeferred())
				.ThenWaitFor(sessionToken =>
				{
					Uri url = new Uri(this.SupportTicketServiceLocation, CreateTicketEndpoint);
					webRequest = this.WebRequestFactory.Create(url);
					webRequest.Method = "POST";
					webRequest.Headers.Add(RequestedByHeader, sessionToken.PlayerId.ToString());
					webRequest.Headers.Add(AuthorizationHeader, sessionToken.RawToken);
					return webRequest.GetRequestStreamDeferred();
				})
				.ThenWaitFor(requestStream =>
				{
					// FromObject uses the opt-in JsonProperty fields, giving snake_case keys such
					// as "player_id" and "question_type". The "game" value from the options is
					// then added beside them.
					JObject requestParameters = JObject.FromObject(supportRequest);
					requestParameters[GameProperty] = this.Options.Game;
					this.JsonSerializer.ToStream(requestStream, requestParameters);

					// The response is requested only after the whole JSON body has been written to
					// the request stream.
					return webRequest.GetResponseStreamDeferred();
				})
				.Then(responseStream => this.JsonSerializer.Deserialize<SupportTicket>(responseStream))
				.CatchAndWaitFor(exc => this.GetMgpServiceError(exc)
						.Then<MgpServiceError, SupportTicket>(mgpServiceError =>
						{
							// A 400 response is split by error code. For example,
							// ERROR_CLIENT_INVALID_PLAYER_ID gives "player id was not valid",
							// while a 400 with any other code gives the generic "request was not
							// valid". Every case throws, so the returned promise rejects whenever
							// an error reaches this handler.
							switch (mgpServiceError.StatusCode)
							{
								case HttpStatusCode.BadRequest:
									if (mgpServiceError.ErrorCode.Equals("ERROR_CLIENT_INVALID_JSON"))
									{
										throw new SupportTicketException(mgpServiceError, "The support ticket request json was not valid.", exc);
									}
									if (mgpServiceError.ErrorCode.Equals("ERROR_CLIENT_INVALID_PLAYER_ID"))
									{
										throw new SupportTicketException(mgpServiceError, "The support ticket player id was not valid.", exc);
									}
									throw new SupportTicketException(mgpServiceError, "The support ticket request was not valid.", exc);
								case HttpStatusCode.Unauthorized:
									throw new SupportTicketException(mgpServiceError, "Unauthorized request.", exc);
								case HttpStatusCode.Forbidden:
									throw new SupportTicketException(mgpServiceError, "Permission denied.", exc);
								case HttpStatusCode.InternalServerError:
									throw new SupportTicketException(mgpServiceError, "Internal server error.", exc);
								default:
									throw new SupportTicketException(mgpServiceError, "Failed to create support ticket.", exc);
							}
						}
					)
				);
		}

		 /// <summary>
		 /// Creates the get last ticket deferred.
		 /// </summary>
		 /// <returns>The promise of the support ticket.</returns>
		public IPromise<SupportTicket> GetLastTicketDeferred()
		{
			IWebRequest webRequest = null;
			return Deferred.StartWaitFor(() => this.AccountService.GetSessionTokenDeferred())
				.ThenWaitFor(sessionToken =>
				{
					// For a player id P this gives "v1/ticket/P". BuildEndpoint then adds the game
					// as a query parameter, and the relative result is resolved against the
					// service location.
					string endpoint = $"{GetTicketEndpoint}/{sessionToken.PlayerId}";

					ParameterDictionary queryParameters = new ParameterDictionary();
					queryParameters.Add(GameProperty, this.Options.Game);
					string url = this.BuildEndpoint(endpoint, queryParameters);

					Uri baseUri = new Uri(url, UriKind.Relative);
					Uri uri = new Uri(this.SupportTicketServiceLocation, baseUri);

					webRequest = this.WebRequestFactory.Create(uri);
					webRequest.Method = WebRequestMethods.Http.Get;
					webRequest.Headers.Add(RequestedByHeader, sessionToken.PlayerId.ToString());
					webRequest.Headers.Add(AuthorizationHeader, sessionToken.RawToken);

					return webRequest.GetResponseStreamDeferred();
				})
				.Then(responseStream => this.JsonSerializer.Deserialize<SupportTicket>(responseStream))
				.CatchAndWaitFor(exc => this.GetMgpServiceError(exc)
						.Then<MgpServiceError, SupportTicket>(mgpServiceError =>
						{
							// This operation has no Unauthorized case, so a 401 falls to the
							// default message "Failed to get last support ticket."
							switch (mgpServiceError.StatusCode)
							{
								case HttpStatusCode.BadRequest:
									if (mgpServiceError.ErrorCode.Equals("ERROR_CLIENT_INVALID_PLAYER_ID"))
									{
										throw new SupportTicketException(mgpServiceError, "The support ticket player id was not valid.", exc);
									}
									throw new SupportTicketException(mgpServiceError, "Invalid parameters.", exc);
								case HttpStatusCode.Forbidden:
									throw new SupportTicketException(mgpServiceError, "Permission denied.", exc);
								case HttpStatusCode.InternalServerError:
									throw new SupportTicketException(mgpServiceError, "Internal server error.", exc);
								default:
									throw new SupportTicketException(mgpServiceError, "Failed to get last support ticket.", exc);
							}
						}
					)
				);
		}

		public IPromise<IDictionary<string, SupportContactDetails>> GetSupportContactDetailsDeferred(string region)
        {
            IWebRequest webRequest = null;
            return Deferred.StartWaitFor(() => this.AccountService.GetSessionTokenDeferred())
                .ThenWaitFor(sessionToken =>
                {
                    // The region is placed into the path exactly as given, and no query parameters
                    // are passed. Unlike create and get-last, this request sends no X-Requested-By
                    // header.
                    string url = this.BuildEndpoint($"{GetContactDetailsEndpoint}/{region}", null);
                    Uri baseUri = new Uri(url, UriKind.Relative);
                    Uri uri = new Uri(this.SupportTicketServiceLocation, baseUri);

                    webRequest = this.WebRequestFactory.Create(uri);
                    webRequest.Headers.Add(AuthorizationHeader, sessionToken.RawToken);
                    webRequest.Method = WebRequestMethods.Http.Get;

                    return webRequest.GetResponseStreamDeferred();
                })
                .Then(responseStream => this.JsonSerializer.Deserialize<IDictionary<string, SupportContactDetails>>(responseStream))
                .CatchAndWaitFor(exc => this.GetMgpServiceError(exc)
                        .Then<MgpServiceError, IDictionary<string, SupportContactDetails>>(mgpServiceError =>
                        {
                            // The region is repeated in both the not-found message and the default
                            // message, so the caller can tell which lookup failed.
                            switch (mgpServiceError.StatusCode)
                            {
                                case HttpStatusCode.NotFound:
                                    throw new SupportTicketException(mgpServiceError, $"Support contact details not found for \"{region}\".", exc);
                                case HttpStatusCode.InternalServerError:
                                    throw new SupportTicketException(mgpServiceError, "Internal server error.", exc);
                                default:
                                    throw new SupportTicketException(mgpServiceError, $"Failed to get support contact details for \"{region}\".", exc);
                            }
                        }
                    )
                );
        }

		 /// <summary>
		 /// Gets the ticket schema deferred.
		 /// </summary>
		 /// <returns>The promise of the support request schema.</returns>
		public IPromise<SupportRequestSchema> GetTicketSchemaDeferred()
		{
			IWebRequest webRequest = null;
			return Deferred.StartWaitFor(() => this.AccountService.GetSessionTokenDeferred())
				.ThenWaitFor(sessionToken =>
				{
					// Only the Authorization header is set. The token is still awaited first, so a
					// failure to get a token rejects this promise too.
					Uri uri = new Uri(this.SupportTicketServiceLocation, GetTicketSchemaEndpoint);
					webRequest = this.WebRequestFactory.Create(uri);
					webRequest.Method = WebRequestMethods.Http.Get;
					webRequest.Headers.Add(AuthorizationHeader, sessionToken.RawToken);

					// The response body is a dictionary keyed by language. The next step wraps it
					// in a SupportRequestSchema, whose constructor rejects a null dictionary.
					return webRequest.GetResponseStreamDeferred();
				})
				.Then(responseStream => new SupportRequestSchema(this.JsonSerializer.Deserialize<IDictionary<string, SupportRequestSchema.SchemaLanguage>>(responseStream)))
				.CatchAndWaitFor(exc => this.GetMgpServiceError(exc)
						.Then<MgpServiceError, SupportRequestSchema>(mgpServiceError =>
						{
							switch (mgpServiceError.StatusCode)
							{
								// Only a 500 gets its own message; every other status, including
								// 4xx, gets the generic schema failure message.
								case HttpStatusCode.InternalServerError:
									throw new SupportTicketException(mgpServiceError, "Internal server error.", exc);
								default:
									throw new SupportTicketException(mgpServiceError, "Failed to get support ticket schemas.", exc);
							}
						}
					)
				);
		}
	}
}
