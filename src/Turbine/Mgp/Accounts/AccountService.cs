/*
 * Logs a device in with its RSA key, keeps the resulting session token, and runs the account and
 * player-lookup calls that need that token. Each account operation first awaits
 * GetSessionTokenDeferred, which reuses the current token until renewal is due and otherwise
 * starts or joins a single login. It then sends through SendDeferred, which applies the shared
 * rate limit and parses the JSON reply. Replies carrying a token go through OnSessionResponse,
 * which stores the token under syncLock, raises the player-id notifications and feeds any account
 * data to the processors. Most failures are folded into an AccountException by GetAccountException
 * before the promise rejects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Security.Cryptography;
using Turbine.Threading.Deferrable;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// The concrete <see cref="IAccountService"/> implementation.
    /// </summary>
    /// <remarks>
    /// The anonymous identity of the device is the RSA key named by <see cref="AccountServiceOptions.KeyName"/>.
    /// Logging in is a challenge on the "authentication" service: the public key is posted to
    /// <c>v1/session/challenge</c>, the server answers with a nonce encrypted with that key, and the decrypted
    /// nonce is posted to <c>v1/session</c>, which answers with the session token (a JWT), whether the player
    /// is instantiated and the account data handed to the <see cref="IAccountDataProcessor"/>s.
    /// Associated players are looked up on the "idmap" service.
    /// </remarks>
    public class AccountService : MgpService, IAccountService
    {
        #region Constants

        private const string ChallengeEndpoint = "v1/session/challenge";
        private const string SessionEndpoint = "v1/session";
        private const string InstantiatePlayerEndpoint = "v1/player/instantiate";
        private const string AccountsEndpoint = "v1/accounts";
        /// <summary>
        /// This is a format string; GetPlayerId puts the lower-cased provider name into its {0}
        /// slot.
        /// </summary>
        private const string PlayerLookupEndpoint = "v1/player/{0}";
        private const string PlayerSearchEndpoint = "v1/players/search";

        private const string GameProperty = "game";
        private const string PublicKeyProperty = "public_key";
        private const string ChallengeIdProperty = "challenge_id";
        private const string ChallengeProperty = "challenge";
        private const string ResponseProperty = "response";
        private const string FriendCodeProperty = "friend_code";
        private const string TokenProperty = "token";
        private const string InstantiatedProperty = "instantiated";
        private const string DataProperty = "data";
        private const string PlayerIdProperty = "player_id";

        #endregion

        #region Fields

        /// <summary>
        /// Guards sessionToken and pendingSessionToken; the rate-limit queue is locked on itself
        /// instead.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Holds the requests admitted within the rate-limit window, oldest first, so
        /// CheckRateLimit can drop expired entries from the front.
        /// </summary>
        private readonly Queue<RequestDetails> requestHistory = new Queue<RequestDetails>();
        /// <summary>
        /// Only SetSessionToken assigns this, always with a newly built token.
        /// </summary>
        private ISessionToken sessionToken;
        /// <summary>
        /// Holds the login still in flight, which concurrent callers share; it is null when no
        /// login is running.
        /// </summary>
        private IPromise<ISessionToken> pendingSessionToken;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the service options.
        /// </summary>
        public new AccountServiceOptions Options { get; }

        /// <summary>
        /// Gets the registered account providers.
        /// </summary>
        public IList<IAccountProvider> AccountProviders { get; }

        /// <summary>
        /// Gets the current session token, or <see langword="null"/> before the first login.
        /// </summary>
        public ISessionToken SessionToken => this.sessionToken;

        /// <summary>
        /// This stays null until a first token has been stored.
        /// </summary>
        public Guid? PlayerId => this.sessionToken?.PlayerId;

        /// <summary>
        /// Supplies the key named by KeyName; the key is fetched once per login and once per
        /// account switch.
        /// </summary>
        protected IRsaKeyProvider RsaKeyProvider { get; }

        protected IDateTimeProvider DateTimeProvider { get; }

        protected IList<IAccountDataProcessor> AccountDataProcessors { get; }

        /// <summary>
        /// Looked up in the service locator on each access rather than cached.
        /// </summary>
        protected Uri AuthenticationServiceLocation => this.ServiceLocator[MgpServices.Authentication];

        protected Uri IdMapServiceLocation => this.ServiceLocator[MgpServices.IdMap];

        #endregion

        #region Events

        /// <summary>
        /// SetSessionToken raises this only when the stored token's player id differs from the
        /// previous one, right after the PlayerId property-changed notification.
        /// </summary>
        public event EventHandler<EventArgs> PlayerIdChanged;

        /// <summary>
        /// Occurs when getting a session token fails.
        /// </summary>
        public event EventHandler<AccountErrorEventArgs> AccountError;

        /// <summary>
        /// Occurs when a request is refused because more than <see cref="AccountServiceOptions.MaximumRequestCount"/>
        /// requests were made within <see cref="AccountServiceOptions.RequestWindowInMinutes"/>.
        /// </summary>
        public event EventHandler<RateLimitEventArgs> RateLimitExceeded;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountService" /> class.
        /// </summary>
        /// <param name="options">The service options.</param>
        /// <param name="rsaKeyProvider">Provides the RSA key that is the anonymous identity.</param>
        /// <param name="dateTimeProvider">The date time provider.</param>
        /// <param name="logManager">The <see cref="ILogManager"/> implementation.</param>
        /// <param name="webRequestFactory">The <see cref="IWebRequestFactory"/> implementation.</param>
        /// <param name="serviceLocator">The <see cref="IMgpServiceLocator" /> implementation.</param>
        /// <param name="accountProviders">The registered account providers, if any.</param>
        /// <param name="accountDataProcessors">The processors of the account data sent at login, if any.</param>
        public AccountService(
            AccountServiceOptions options,
            IRsaKeyProvider rsaKeyProvider,
            IDateTimeProvider dateTimeProvider,
            ILogManager logManager,
            IWebRequestFactory webRequestFactory,
            IMgpServiceLocator serviceLocator,
            IEnumerable<IAccountProvider> accountProviders = null,
            IEnumerable<IAccountDataProcessor> accountDataProcessors = null)
            : base(options, logManager, webRequestFactory, serviceLocator)
        {
            Guard.Argument.IsNotNull(options, nameof(options));
            Guard.Argument.IsNotNull(rsaKeyProvider, nameof(rsaKeyProvider));
            Guard.Argument.IsNotNull(dateTimeProvider, nameof(dateTimeProvider));

            this.Options = options;
            this.RsaKeyProvider = rsaKeyProvider;
            this.DateTimeProvider = dateTimeProvider;
            // Both sequences are copied into read-only lists, so a null argument gives an empty
            // list and later changes to the caller's sequence have no effect here.
            this.AccountProviders = (accountProviders ?? Enumerable.Empty<IAccountProvider>()).ToList().AsReadOnly();
            this.AccountDataProcessors = (accountDataProcessors ?? Enumerable.Empty<IAccountDataProcessor>()).ToList().AsReadOnly();
        }

        #endregion

        #region Session token

        /// <summary>
        /// Returns the current token while it is fresh; otherwise it joins the running login or
        /// starts one. The whole decision runs under syncLock, so two callers cannot both start a
        /// login.
        /// </summary>
        public IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            lock (this.syncLock)
            {
                // A token past its renewal point is not reused even if it has not expired yet.
                if (this.sessionToken != null && !this.IsRenewalDue(this.sessionToken))
                {
                    return Promise<ISessionToken>.FromValue(this.sessionToken);
                }

                // Concurrent callers share one login.
                if (this.pendingSessionToken != null)
                {
                    return this.pendingSessionToken;
                }

                // Declared before it is assigned so the completion callback can compare the
                // pending field with this very promise.
                IPromise<ISessionToken> login = null;
                login = this.LoginDeferred().Always((token, exc) =>
                {
                    lock (this.syncLock)
                    {
                        // The slot is cleared only if it still holds this login, so a newer login
                        // stored there is not dropped. The nested lock succeeds if the callback
                        // runs on the same thread, because Monitor locks are re-entrant.
                        if (this.pendingSessionToken == login)
                        {
                            this.pendingSessionToken = null;
                        }
                    }
                });

                // A login that completed at once is not kept as pending.
                if (login.IsPending)
                {
                    // If the login already finished, its callback has already run and found
                    // nothing to clear. Storing a finished login would leave it in the slot, so
                    // every later caller would get it back, including a failed one.
                    this.pendingSessionToken = login;
                }
                return login;
            }
        }

        /// <summary>
        /// A token is renewed once <see cref="AccountServiceOptions.RenewTicketLifetimePercentage"/> of its lifetime has
        /// passed since it was received.
        /// </summary>
        protected virtual bool IsRenewalDue(ISessionToken token)
        {
            // Without both times the lifetime is unknown, so the token is renewed at once.
            if (token.ExpirationTime == null || token.IssuedAtTime == null)
            {
                return true;
            }

            TimeSpan lifetime = token.ExpirationTime.Value - token.IssuedAtTime.Value;
            // Example: an issued-at of second 0 and an expiry of second 3600 give a one-hour
            // lifetime; with a percentage of 0.75, renewal falls 45 minutes later.
            TimeSpan renewAfter = TimeSpan.FromTicks((long)(lifetime.Ticks * (double)this.Options.RenewTicketLifetimePercentage));
            // The offset is counted from CreatedAt, not from IssuedAtTime; the server's two times
            // supply only the length of the lifetime.
            return DateTime.UtcNow >= token.CreatedAt + renewAfter;
        }

        /// <summary>
        /// Runs the login as a chain: challenge request, decrypted answer, then session. The key
        /// and the stopwatch are captured so the later steps reuse the same key and time only the
        /// session request.
        /// </summary>
        private IPromise<ISessionToken> LoginDeferred()
        {
            IRsaKey rsaKey = null;
            Stopwatch stopwatch = new Stopwatch();

            return Deferred
                .StartWaitFor(() =>
                {
                    // The key is fetched once per login, and the second step reuses it so both
                    // requests carry the same public key.
                    rsaKey = this.RsaKeyProvider.GetKey(new RsaKeyParameters { KeyName = this.Options.KeyName });

                    JObject challengeRequest = new JObject();
                    challengeRequest[GameProperty] = this.Options.Game;
                    challengeRequest[PublicKeyProperty] = rsaKey.ExportPem();

                    return this.SendDeferred("Challenge", this.AuthenticationServiceLocation, ChallengeEndpoint, "POST", challengeRequest, null);
                })
                .ThenWaitFor(challengeResponse =>
                {
                    // A null reply, a missing challenge or an empty challenge ends the login with
                    // a parse error instead of a null reference.
                    string challenge = (string)challengeResponse?[ChallengeProperty];
                    if (string.IsNullOrEmpty(challenge))
                    {
                        throw new AccountParseException("The login challenge is missing from the server response.");
                    }

                    JObject sessionRequest = new JObject();
                    sessionRequest[GameProperty] = this.Options.Game;
                    sessionRequest[PublicKeyProperty] = rsaKey.ExportPem();
                    // The challenge id is echoed back unchanged, next to the answer.
                    sessionRequest[ChallengeIdProperty] = challengeResponse[ChallengeIdProperty];
                    // The challenge arrives Base64-encoded and encrypted with the public key, so
                    // only the private key can recover it. The plain nonce is sent back
                    // Base64-encoded.
                    sessionRequest[ResponseProperty] = Convert.ToBase64String(rsaKey.Decrypt(Convert.FromBase64String(challenge)));
                    if (!string.IsNullOrEmpty(this.Options.FriendCode))
                    {
                        sessionRequest[FriendCodeProperty] = this.Options.FriendCode;
                    }

                    // Timing starts only here, so the measured ping covers the session request and
                    // not the challenge round.
                    stopwatch.Start();
                    return this.SendDeferred("Login", this.AuthenticationServiceLocation, SessionEndpoint, "POST", sessionRequest, null);
                })
                .Then(sessionResponse =>
                {
                    stopwatch.Stop();
                    // The elapsed time of the session request becomes the token's ping.
                    return this.OnSessionResponse(sessionResponse, stopwatch.Elapsed);
                })
                .CatchAndWaitFor(exc => this.GetAccountException(exc, "Failed to log in.")
                    .Then<AccountException, ISessionToken>(accountException =>
                    {
                        // Only login failures raise AccountError; the other operations rethrow
                        // without it.
                        this.AccountError?.Invoke(this, new AccountErrorEventArgs(accountException));
                        // Rethrown so the login promise rejects with the account exception, and so
                        // does every caller sharing that promise.
                        throw accountException;
                    }));
        }

        /// <summary>
        /// Reads a response carrying a session token, makes it the current token and hands the account data to the
        /// processors.
        /// </summary>
        private ISessionToken OnSessionResponse(JToken sessionResponse, TimeSpan ping)
        {
            // A missing token property gives a null raw token, and a missing instantiated flag
            // counts as false.
            string rawToken = (string)sessionResponse?[TokenProperty];
            bool isInstantiated = sessionResponse?[InstantiatedProperty]?.Value<bool>() ?? false;
            ISessionToken token = new SessionToken(rawToken, isInstantiated, this.DateTimeProvider, ping);

            // The token is stored, and the player-id notifications raised, before any processor
            // sees the data.
            this.SetSessionToken(token);

            JToken data = sessionResponse[DataProperty];
            // An explicit JSON null counts as no data, so processors are called only with real
            // content.
            if (data != null && data.Type != JTokenType.Null)
            {
                // Processors run in registration order, and one that throws stops the ones after
                // it.
                foreach (IAccountDataProcessor accountDataProcessor in this.AccountDataProcessors)
                {
                    accountDataProcessor.OnAccountDataReceived(token, data);
                }
            }

            return token;
        }

        private void SetSessionToken(ISessionToken token)
        {
            Guid? previousPlayerId;
            lock (this.syncLock)
            {
                // The old id is read and the token replaced in one locked step, so no other token
                // can be stored in between.
                previousPlayerId = this.PlayerId;
                this.sessionToken = token;
            }

            this.Logger.Debug("Session token received for player {0}, expires {1}.", token.PlayerId, token.ExpirationTime);

            // This is a nullable comparison: going from no token to a token with an id counts as a
            // change. Notifications run outside syncLock.
            if (previousPlayerId != token.PlayerId)
            {
                this.RaisePropertyChanged(nameof(this.PlayerId));
                this.PlayerIdChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Player and accounts

        /// <summary>
        /// Creates the player only when the current token is not flagged as instantiated; otherwise
        /// it completes without a request.
        /// </summary>
        public IPromise InstantiatePlayerDeferred()
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(token =>
                {
                    if (token.IsInstantiated)
                    {
                        return Promise.Success;
                    }

                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // Sent with the token but no body, so SendDeferred opens no request stream.
                    return this.SendDeferred("InstantiatePlayer", this.AuthenticationServiceLocation, InstantiatePlayerEndpoint, "POST", null, token)
                        .Then(response =>
                        {
                            stopwatch.Stop();
                            // The server may hand out a new token; otherwise the current one is kept and flagged. The
                            // account data it sends (the new player's inventory) goes to the processors as a login's does.
                            var answer = response as JObject ?? new JObject();
                            // A reply without a token reuses the current raw token.
                            // OnSessionResponse then builds a new token with the instantiated flag
                            // set, which lets later calls return at once.
                            answer[TokenProperty] = (string)answer[TokenProperty] ?? token.RawToken;
                            answer[InstantiatedProperty] = true;
                            this.OnSessionResponse(answer, stopwatch.Elapsed);
                        });
                })
                .CatchAndWaitFor(exc => this.GetAccountException(exc, "Failed to instantiate the player.")
                    .Then(accountException => { throw accountException; }));
        }

        /// <summary>
        /// Lists the accounts bound to the current player, one per recognised provider.
        /// </summary>
        public IPromise<IList<AccountInfo>> GetAssociatedAccountsDeferred()
        {
            return this.GetSessionTokenDeferred()
                .ThenWaitFor(token => this.SendDeferred("GetAssociatedAccounts", this.AuthenticationServiceLocation, AccountsEndpoint, "GET", null, token))
                .Then(response =>
                {
                    IList<AccountInfo> accounts = new List<AccountInfo>();
                    JObject accountsJson = response as JObject;
                    // An empty reply, or one that is not an object, means no associated accounts.
                    if (accountsJson == null)
                    {
                        return accounts;
                    }

                    // Each property names the provider of one associated account.
                    foreach (KeyValuePair<string, JToken> account in accountsJson)
                    {
                        // A provider that cannot parse account info is treated like an unknown
                        // one: it is skipped with a warning.
                        IAccountProviderParser parser = this.FindAccountProvider(account.Key) as IAccountProviderParser;
                        if (parser == null)
                        {
                            this.Logger.Warn("No account provider registered for associated account \"{0}\".", account.Key);
                            continue;
                        }

                        AccountInfo accountInfo;
                        try
                        {
                            accountInfo = parser.ParseAccountInfo(this.JsonSerializer, account.Value);
                        }
                        catch (Exception exc)
                        {
                            // One unparsable entry fails the whole call rather than returning a
                            // partial list.
                            throw AccountParseException.Create(exc, "Unable to parse the \"{0}\" account information.", account.Key);
                        }

                        // A parser may return null to leave an entry out.
                        if (accountInfo != null)
                        {
                            accounts.Add(accountInfo);
                        }
                    }

                    return accounts;
                })
                .CatchAndWaitFor(exc => this.GetAccountException(exc, "Failed to get the associated accounts.")
                    .Then<AccountException, IList<AccountInfo>>(accountException => { throw accountException; }));
        }

        public IPromise AssociateAccountDeferred(AccountAccessInfo options)
        {
            Guard.Argument.IsNotNull(options, nameof(options));

            JObject accessInfo = JObject.FromObject(options, this.JsonSerializer);
            // Example: a provider named "Abc" posts to v1/accounts/abc.
            string endpoint = string.Format("{0}/{1}", AccountsEndpoint, options.Provider.Name.ToLowerInvariant());

            return this.GetSessionTokenDeferred()
                .ThenWaitFor(token => this.SendDeferred("AssociateAccount", this.AuthenticationServiceLocation, endpoint, "POST", accessInfo, token))
                .Then(response => { })
                .CatchAndWaitFor(exc => this.GetAccountException(exc, string.Format("Failed to associate the {0} account.", options.Provider.Name))
                    .Then(accountException => { throw accountException; }));
        }

        public IPromise<Guid?> GetPlayerId(AccountAccessInfo accountAccessInfo)
        {
            Guard.Argument.IsNotNull(accountAccessInfo, nameof(accountAccessInfo));

            JObject accessInfo = JObject.FromObject(accountAccessInfo, this.JsonSerializer);
            // Example: a provider named "Abc" posts to v1/player/abc on the idmap service.
            string endpoint = string.Format(PlayerLookupEndpoint, accountAccessInfo.Provider.Name.ToLowerInvariant());

            return this.GetSessionTokenDeferred()
                .ThenWaitFor(token => this.SendDeferred("GetPlayerId", this.IdMapServiceLocation, endpoint, "POST", accessInfo, token))
                .Then(response =>
                {
                    string playerId = (string)response?[PlayerIdProperty];
                    // An absent or empty id gives null. A malformed id makes the Guid constructor
                    // throw, and the catch below turns that into an account exception.
                    return string.IsNullOrEmpty(playerId) ? (Guid?)null : new Guid(playerId);
                })
                .CatchAndWaitFor(exc =>
                {
                    // No player is bound to that account.
                    if ((exc as HttpWebResponseException)?.StatusCode == HttpStatusCode.NotFound)
                    {
                        // Resolved with null, the same result as a reply with an empty player id,
                        // so callers need no separate case.
                        return Promise<Guid?>.FromValue(null);
                    }

                    return this.GetAccountException(exc, string.Format("Failed to get the player of the {0} account.", accountAccessInfo.Provider.Name))
                        .Then<AccountException, Guid?>(accountException => { throw accountException; });
                });
        }

        public IPromise<IDictionary<Guid, AccountMetadata>> FindAssociatedPlayers(FindAssociatedPlayersRequest request)
        {
            Guard.Argument.IsNotNull(request, nameof(request));

            // One property per provider, e.g. { "Facebook": [ "1234" ], "WBID": [ "…" ] }.
            JObject searchJson = new JObject();
            // Criteria sharing a Name overwrite each other in the JSON object, so the last one
            // wins.
            foreach (FindAssociatedPlayerSearchCriteria searchCriteria in request.SearchCriteria)
            {
                searchJson[searchCriteria.Name] = searchCriteria.ToJson();
            }

            return this.GetSessionTokenDeferred()
                .ThenWaitFor(token => this.SendDeferred("FindAssociatedPlayers", this.IdMapServiceLocation, PlayerSearchEndpoint, "POST", searchJson, token))
                .Then(response =>
                {
                    IDictionary<Guid, AccountMetadata> players = new Dictionary<Guid, AccountMetadata>();
                    JObject playersJson = response as JObject;
                    if (playersJson == null)
                    {
                        return players;
                    }

                    // Each property is a player id whose value holds the metadata of its matched accounts by provider name.
                    foreach (KeyValuePair<string, JToken> player in playersJson)
                    {
                        Guid playerId;
                        // A key that is not a Guid fails the whole search.
                        if (!Guid.TryParse(player.Key, out playerId))
                        {
                            throw AccountParseException.Create("Invalid player id \"{0}\" in the associated players.", player.Key);
                        }

                        IList<IAccountProvider> providers = new List<IAccountProvider>();
                        JObject metadataJson = player.Value as JObject;
                        if (metadataJson != null)
                        {
                            foreach (KeyValuePair<string, JToken> metadata in metadataJson)
                            {
                                // Provider names unknown to this service are left out of the
                                // provider list but stay in the raw metadata stored below.
                                IAccountProvider provider = this.FindAccountProvider(metadata.Key);
                                if (provider != null)
                                {
                                    providers.Add(provider);
                                }
                            }
                        }

                        // A player whose value is not an object still gets an entry, with an empty
                        // provider list.
                        players[playerId] = new AccountMetadata(providers, player.Value);
                    }

                    return players;
                })
                .CatchAndWaitFor(exc => this.GetAccountException(exc, "Failed to find the associated players.")
                    .Then<AccountException, IDictionary<Guid, AccountMetadata>>(accountException => { throw accountException; }));
        }

        /// <summary>
        /// Recovers an account through its provider's recovery endpoint and adopts the player and
        /// token from the reply.
        /// </summary>
        public IPromise SwitchAccountDeferred(AccountAccessInfo options)
        {
            Guard.Argument.IsNotNull(options, nameof(options));

            // The access info is serialized with the service's serializer; the game, and later the
            // public key, are added to the same object.
            JObject recoveryRequest = JObject.FromObject(options, this.JsonSerializer);
            recoveryRequest[GameProperty] = this.Options.Game;
            Stopwatch stopwatch = new Stopwatch();

            return this.GetSessionTokenDeferred()
                .ThenWaitFor(token =>
                {
                    // The server binds this device's key to the recovered player, so later logins keep that player.
                    recoveryRequest[PublicKeyProperty] = this.RsaKeyProvider.GetKey(new RsaKeyParameters { KeyName = this.Options.KeyName }).ExportPem();
                    // As in login, timing starts right before the request, so the ping covers only
                    // the recovery call.
                    stopwatch.Start();
                    // The endpoint comes from the provider rather than the constants above, and is
                    // resolved against the authentication service.
                    return this.SendDeferred("SwitchAccount", this.AuthenticationServiceLocation, options.Provider.RecoveryEndpoint, "POST", recoveryRequest, token);
                })
                .Then(response =>
                {
                    stopwatch.Stop();
                    // The reply takes the same path as a login reply, so a different player id
                    // raises PlayerIdChanged.
                    this.OnSessionResponse(response, stopwatch.Elapsed);
                })
                .CatchAndWaitFor(exc => this.GetAccountException(exc, string.Format("Failed to switch to the {0} account.", options.Provider.Name))
                    .Then(accountException => { throw accountException; }));
        }

        private IAccountProvider FindAccountProvider(string name)
        {
            // Names are compared case-insensitively and the first match wins, so "abc" and "ABC"
            // both find a provider named "Abc".
            return this.AccountProviders.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Requests

        /// <summary>
        /// Sends a JSON request (with the session token, when given) and reads the JSON reply, or null for an empty
        /// reply.
        /// </summary>
        private IPromise<JToken> SendDeferred(string requestName, Uri serviceLocation, string endpoint, string method, JToken body, ISessionToken token)
        {
            // Kept across the steps so it can be disposed once the body has been read.
            IWebResponse webResponse = null;

            return Deferred
                .StartWaitFor(() =>
                {
                    // The limit is checked when the request is sent, after any wait for the
                    // session token, not when the operation was called.
                    this.CheckRateLimit(requestName);

                    // The endpoint is relative to the service base: a base ending in a slash gets
                    // it appended, while a base without one has its last path segment replaced.
                    Uri uri = new Uri(serviceLocation, endpoint);
                    return this.BuildRequest(() =>
                    {
                        IWebRequest webRequest = this.WebRequestFactory.Create(uri);
                        webRequest.Method = method;
                        webRequest.Accept = "application/json";
                        if (token != null)
                        {
                            // The raw token goes into the Authorization header as is, with no
                            // scheme prefix.
                            webRequest.Headers[HttpRequestHeader.Authorization] = token.RawToken;
                        }

                        if (body == null)
                        {
                            // Without a body, no content type is set and no request stream is
                            // opened.
                            return webRequest.GetResponseDeferred();
                        }

                        webRequest.ContentType = "application/json";
                        return webRequest.GetRequestStreamDeferred().ThenWaitFor(requestStream =>
                        {
                            // The body is fully written to the request stream before the response
                            // is requested.
                            this.JsonSerializer.ToStream(requestStream, body);
                            return webRequest.GetResponseDeferred();
                        });
                    });
                })
                .ThenWaitFor(response =>
                {
                    webResponse = response;
                    // Only the declared length is checked; a response that passes is then read in
                    // full.
                    if (response.ContentLength > this.Options.MaxTokenSize)
                    {
                        throw new AccountException(MgpServiceError.Empty, string.Format("The {0} response is too large ({1} bytes).", requestName, response.ContentLength));
                    }

                    return response.GetResponseStreamDeferred();
                })
                .Then(responseStream =>
                {
                    using (responseStream)
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        string json = reader.ReadToEnd();
                        webResponse.Dispose();
                        // An empty or whitespace-only body becomes null, which the callers above
                        // treat as a reply with no data.
                        return string.IsNullOrWhiteSpace(json) ? null : JToken.Parse(json);
                    }
                });
        }

        /// <summary>
        /// Refuses the request when the requests of the last <see cref="AccountServiceOptions.RequestWindowInMinutes"/>
        /// already reach <see cref="AccountServiceOptions.MaximumRequestCount"/>.
        /// </summary>
        private void CheckRateLimit(string requestName)
        {
            RequestDetails[] requests = null;
            lock (this.requestHistory)
            {
                // Example: with a 5-minute window and a limit of 10, entries older than now minus
                // 5 minutes are dropped; if 10 remain, the 11th request is refused.
                DateTime windowStart = DateTime.UtcNow.AddMinutes(-this.Options.RequestWindowInMinutes);
                // The queue is in time order, so all expired entries are at the front.
                while (this.requestHistory.Count > 0 && this.requestHistory.Peek().Timestamp < windowStart)
                {
                    this.requestHistory.Dequeue();
                }

                if (this.requestHistory.Count >= this.Options.MaximumRequestCount)
                {
                    // The snapshot is taken under the lock, so the log and the event work outside
                    // it on a stable copy.
                    requests = this.requestHistory.ToArray();
                }
                else
                {
                    // Only admitted requests are recorded, so refused ones do not lengthen a
                    // block.
                    this.requestHistory.Enqueue(new RequestDetails(requestName));
                }
            }

            if (requests != null)
            {
                this.Logger.Warn("Rate limit exceeded: {0} requests in {1} minutes, \"{2}\" refused.", requests.Length, this.Options.RequestWindowInMinutes, requestName);
                this.RateLimitExceeded?.Invoke(this, new RateLimitEventArgs(requests));
                // The throw runs inside SendDeferred's first step, so the refused request is never
                // built or sent.
                throw new RateLimitExceededException();
            }
        }

        /// <summary>
        /// Turns a failure into an <see cref="AccountException"/> carrying the server's error, keeping account
        /// exceptions as they are.
        /// </summary>
        private IPromise<AccountException> GetAccountException(Exception exception, string message)
        {
            AccountException accountException = exception as AccountException;
            if (accountException != null)
            {
                // An existing account exception, such as a parse error or the login's rethrow,
                // passes through unchanged, so its message is not wrapped again.
                return Promise<AccountException>.FromValue(accountException);
            }

            // The server's error details are fetched first; their status code picks the sentence
            // added to the caller's message.
            return this.GetMgpServiceError(exception).Then(mgpServiceError =>
            {
                switch (mgpServiceError.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        return new AccountException(mgpServiceError, message + " The request was not valid.", exception);

                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        return new AccountException(mgpServiceError, message + " The request was refused.", exception);

                    case HttpStatusCode.NotFound:
                        return new AccountException(mgpServiceError, message + " The account was not found.", exception);

                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.ServiceUnavailable:
                        return new AccountException(mgpServiceError, message + " An internal server error occurred.", exception);

                    // Any other status code keeps only the caller's message.
                    default:
                        return new AccountException(mgpServiceError, message, exception);
                }
            });
        }

        #endregion
    }
}
