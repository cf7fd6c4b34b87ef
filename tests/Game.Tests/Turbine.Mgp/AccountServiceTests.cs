/*
 * Runs the account service against MgpTestServer, whose AnonymousLogin answers the challenge and
 * session requests. MgpTestServices.Create gives the services with an in-memory RSA key provider,
 * and Build maps service names to the server's URLs. The tests cover a login shared by callers who
 * ask at the same time and the reuse of a valid token, renewal by logging in again, a refused
 * login reported as an AccountException and an AccountError event, retries while the service
 * answers 503, and the local rate limit that refuses calls without sending them. Each promise is
 * awaited with GetResult under a 20-second timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Xunit;

namespace Game.Tests.Turbine.Mgp
{
    public class AccountServiceTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        [Fact]
        public void AnonymousLogin_ReturnsTheIssuedSessionTokenAndItsClaims()
        {
            var login = new MgpTestServer.AnonymousLogin();
            // Requests that AnonymousLogin does not handle make it return null, and the fallback
            // answers them 404 with no body.
            using (var server = new MgpTestServer(r => login.Handle(r) ?? (404, null)))
            {
                var keys = new InMemoryRsaKeyProvider();
                // The "auth" URL has no trailing slash, yet the requests are expected under
                // /auth/v1/, so the path is kept.
                IServiceProvider sp = MgpTestServices.Build(MgpTestServices.Create(keys), new Dictionary<string, string> { ["auth"] = server.BaseUri + "auth" });
                var accountService = sp.GetRequiredService<IAccountService>();
                int playerIdChanges = 0;
                accountService.PlayerIdChanged += (s, e) => playerIdChanges++;

                // Callers asking while the login runs share it.
                IPromise<ISessionToken> first = accountService.GetSessionTokenDeferred();
                IPromise<ISessionToken> second = accountService.GetSessionTokenDeferred();
                ISessionToken token = first.GetResult(Timeout);
                // Both callers receive the very same token instance.
                Assert.Same(token, second.GetResult(Timeout));

                Assert.Equal(login.Token, token.RawToken);
                Assert.Equal(login.PlayerId, token.PlayerId);
                // The version and the one-hour lifetime are values taken from the token that the
                // test login issues.
                Assert.Equal("12.3.4", token.StaticDataVersion);
                // A token from an anonymous login is not instantiated.
                Assert.False(token.IsInstantiated);
                Assert.Equal(TimeSpan.FromHours(1), token.ExpirationTime - token.IssuedAtTime);
                Assert.Equal(login.PlayerId, accountService.PlayerId);
                // The player id changed once, from none to the logged-in player.
                Assert.Equal(1, playerIdChanges);
                // The identity is the RSA key the options name; both requests went to the reserved "auth" endpoint.
                Assert.NotEmpty(keys.RequestedNames);
                Assert.All(keys.RequestedNames, n => Assert.Equal(MgpTestServices.KeyName, n));
                // One login is two requests, the challenge first and then the session.
                Assert.Equal(new[] { "/auth/v1/session/challenge", "/auth/v1/session" }, server.Requests.Select(r => r.Path));
                Assert.Equal("test", (string)server.Requests.First().Json["game"]);

                // A valid token is reused, not fetched again.
                Assert.Same(token, accountService.GetSessionTokenDeferred().GetResult(Timeout));
                // Still two requests, so the cached token was returned without any network call.
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void TokenPastItsRenewalPoint_IsRenewedByLoggingInAgain()
        {
            var login = new MgpTestServer.AnonymousLogin();
            using (var server = new MgpTestServer(r => login.Handle(r) ?? (404, null)))
            {
                var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
                // With the renewal point at 0% of the lifetime, a token is due for renewal as soon
                // as it is issued, so the second call logs in again.
                services.Configure<AccountServiceOptions>(options => options.RenewTicketLifetimePercentage = 0f);
                // With "auth" at the server root, the paths have no /auth prefix, as the retry
                // test also shows.
                IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["auth"] = server.BaseUri.ToString() });
                var accountService = sp.GetRequiredService<IAccountService>();
                int playerIdChanges = 0;
                accountService.PlayerIdChanged += (s, e) => playerIdChanges++;

                ISessionToken first = accountService.GetSessionTokenDeferred().GetResult(Timeout);
                ISessionToken renewed = accountService.GetSessionTokenDeferred().GetResult(Timeout);

                Assert.NotSame(first, renewed);
                // Two full logins of two requests each make four.
                Assert.Equal(4, server.Requests.Count);
                // Same player: no change is reported for the renewal.
                Assert.Equal(1, playerIdChanges);
            }
        }

        [Fact]
        public void RefusedLogin_FailsWithTheAccountExceptionCarryingTheServerError()
        {
            const string error = "{\"title\":\"Forbidden\",\"detail\":\"This device is banned.\",\"errorCode\":\"ERROR_BANNED\",\"httpStatus\":403}";
            // Every request is refused with the same problem body.
            using (var server = new MgpTestServer(r => (403, error)))
            {
                IServiceProvider sp = MgpTestServices.Build(MgpTestServices.Create(new InMemoryRsaKeyProvider()), new Dictionary<string, string> { ["auth"] = server.BaseUri.ToString() });
                // The concrete AccountService is used to subscribe to AccountError.
                var accountService = (AccountService)sp.GetRequiredService<IAccountService>();
                AccountErrorEventArgs raised = null;
                accountService.AccountError += (s, e) => raised = e;

                // GetResult throws the promise's failure. ThrowsAny also accepts subclasses of
                // AccountException.
                var exception = Assert.ThrowsAny<AccountException>(() => accountService.GetSessionTokenDeferred().GetResult(Timeout));

                // The status, errorCode and detail of the problem body become the exception's
                // StatusCode, ErrorCode and Details.
                Assert.Equal(HttpStatusCode.Forbidden, exception.StatusCode);
                Assert.Equal("ERROR_BANNED", exception.ErrorCode);
                Assert.Equal("This device is banned.", exception.Details);
                Assert.Contains("refused", exception.Message);
                // The event carries the same exception instance that fails the promise.
                Assert.Same(exception, raised.Exception);
                // No login succeeded, so no player id was ever set.
                Assert.Null(accountService.PlayerId);
            }
        }

        [Fact]
        public void Login_IsRetriedWhileTheServiceIsUnavailable()
        {
            var login = new MgpTestServer.AnonymousLogin();
            int calls = 0;
            // Trace: the first and second requests, both challenges, get 503, the third challenge
            // and then the session go to the login handler, which makes the four paths checked
            // below.
            using (var server = new MgpTestServer(r => ++calls <= 2 ? (503, "{}") : login.Handle(r) ?? (404, null)))
            {
                var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
                services.Configure<AccountServiceOptions>(options =>
                {
                    // Three attempts are enough to get past the two 503 answers, and the 10 ms
                    // delay keeps the test short.
                    options.RetryAttempts = 3;
                    options.RetryDelay = TimeSpan.FromMilliseconds(10);
                });
                IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["auth"] = server.BaseUri.ToString() });

                ISessionToken token = sp.GetRequiredService<IAccountService>().GetSessionTokenDeferred().GetResult(Timeout);

                Assert.Equal(login.PlayerId, token.PlayerId);
                Assert.Equal(new[] { "/v1/session/challenge", "/v1/session/challenge", "/v1/session/challenge", "/v1/session" }, server.Requests.Select(r => r.Path));
            }
        }

        [Fact]
        public void RequestsBeyondTheRateLimit_AreRefusedWithoutReachingTheServer()
        {
            var login = new MgpTestServer.AnonymousLogin();
            using (var server = new MgpTestServer(r => login.Handle(r) ?? (404, null)))
            {
                var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
                // Three requests are allowed. Challenge, login and the first associated-accounts
                // call use all three, so the fourth call is refused locally.
                services.Configure<AccountServiceOptions>(options => options.MaximumRequestCount = 3);
                IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["auth"] = server.BaseUri.ToString() });
                var accountService = (AccountService)sp.GetRequiredService<IAccountService>();
                RateLimitEventArgs raised = null;
                accountService.RateLimitExceeded += (s, e) => raised = e;

                accountService.GetSessionTokenDeferred().GetResult(Timeout);
                // Then and Catch absorb whatever that call returns, since only its counted request
                // matters here.
                accountService.GetAssociatedAccountsDeferred().Then(a => { }).Catch(e => { }).GetResult(Timeout);
                Assert.ThrowsAny<RateLimitExceededException>(() => accountService.GetAssociatedAccountsDeferred().GetResult(Timeout));

                // The server saw three requests, so the refused call was never sent.
                Assert.Equal(3, server.Requests.Count);
                // The event lists the counted requests by name, in the order they were made.
                Assert.Equal(new[] { "Challenge", "Login", "GetAssociatedAccounts" }, raised.Requests.Select(r => r.Name));
            }
        }
    }
}
