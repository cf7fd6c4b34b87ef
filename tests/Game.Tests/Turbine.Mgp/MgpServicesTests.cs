/*
 * Checks the service locator and two services that use it. The locator maps reserved service
 * identifiers to names in the endpoint dictionary. It throws one exception for a name that is
 * missing from a populated map and another when it was never populated. The log upload service
 * posts the log lines with client version and device hash and turns a refusal into a
 * LogUploadException. The support ticket service logs in first, then posts the ticket with the
 * session token and player id headers and reads back the created ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Mgp;
using Turbine.Mgp.LogUpload;
using Turbine.Mgp.SupportTickets;
using Turbine.Threading.Deferrable;
using Xunit;

namespace Game.Tests.Turbine.Mgp
{
    public class MgpServicesTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        [Fact]
        public void ServiceLocator_ResolvesReservedServicesAndTellsMissingFromUnpopulated()
        {
            var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
            // Binds the LogUpload identifier to the key "log_upload" in the endpoint map given to
            // Build.
            services.AddMgpServiceLocatorReservation(MgpServices.LogUpload, "log_upload");
            // Nothing connects to these URLs, since the test only looks them up in the locator.
            IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["auth"] = "http://127.0.0.1:1/auth", ["log_upload"] = "http://127.0.0.1:1/logs/" });
            var locator = sp.GetRequiredService<IMgpServiceLocator>();

            Assert.Equal(new Uri("http://127.0.0.1:1/logs/"), locator[MgpServices.LogUpload]);
            // The "auth" URL was given with no trailing slash and comes back with one.
            Assert.Equal(new Uri("http://127.0.0.1:1/auth/"), locator[MgpServices.Authentication]);
            // Feed has no entry in the map, so lookup fails with MgpServiceNotFoundException,
            // whose ServiceName is "feed".
            Assert.Equal("feed", Assert.Throws<MgpServiceNotFoundException>(() => locator[MgpServices.Feed]).ServiceName);
            // A locator built with no map throws the not-populated exception rather than the
            // not-found one.
            Assert.Throws<MgpServiceNotPopulatedException>(() => new MgpServiceLocator()[MgpServices.Feed]);
        }

        [Fact]
        public void LogUpload_PostsTheRequestWithClientVersionAndDeviceHash()
        {
            // Every request is answered 200 with an empty JSON object.
            using (var server = new MgpTestServer(r => (200, "{}")))
            {
                var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
                services.AddMgpServiceLocatorReservation(MgpServices.LogUpload, "logupload");
                services.AddMgpLogUploadService(options =>
                {
                    options.ClientVersion = "1.2.3";
                    options.DeviceHash = "device-hash";
                });
                IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["auth"] = server.BaseUri.ToString(), ["logupload"] = server.BaseUri + "upload" });
                var playerId = Guid.NewGuid();

                sp.GetRequiredService<ILogUploadService>().UploadLog(new LogUploadRequest
                {
                    PlayerId = playerId,
                    SessionId = "session-1",
                    LogMessages = new List<string> { "first line", "second line" },
                }).GetResult(Timeout);

                // Exactly one request was made, so the upload was sent without logging in first.
                ReceivedRequest request = Assert.Single(server.Requests);
                Assert.Equal("POST", request.Method);
                // The endpoint starts with "/", so it replaces the path of the located service.
                Assert.Equal("/v1/log", request.Path);
                JObject json = request.Json;
                // The request's fields appear under the snake_case keys checked below.
                Assert.Equal(new[] { "first line", "second line" }, json["logs"].Values<string>());
                Assert.Equal("session-1", (string)json["session_id"]);
                // The player id is sent as "unauthenticated_player_id".
                Assert.Equal(playerId, (Guid)json["unauthenticated_player_id"]);
                Assert.Equal("1.2.3", (string)json["client_version"]);
                Assert.Equal("device-hash", (string)json["hash"]);
            }
        }

        [Fact]
        public void LogUpload_RefusedUploadFailsWithTheServerError()
        {
            // Every request gets a 404 with a problem body naming ERROR_PLAYER_NOT_FOUND.
            using (var server = new MgpTestServer(r => (404, "{\"title\":\"Not Found\",\"errorCode\":\"ERROR_PLAYER_NOT_FOUND\",\"httpStatus\":404}")))
            {
                var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
                services.AddMgpServiceLocatorReservation(MgpServices.LogUpload, "logupload");
                services.AddMgpLogUploadService();
                // Only the upload endpoint is mapped, and a single request reaches it.
                IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["logupload"] = server.BaseUri.ToString() });

                // An empty LogUploadRequest is still sent, and the refusal surfaces through
                // GetResult.
                var exception = Assert.ThrowsAny<LogUploadException>(() => sp.GetRequiredService<ILogUploadService>().UploadLog(new LogUploadRequest()).GetResult(Timeout));

                Assert.Single(server.Requests);
                Assert.Equal(System.Net.HttpStatusCode.NotFound, exception.StatusCode);
                Assert.Equal("ERROR_PLAYER_NOT_FOUND", exception.ErrorCode);
                // The message is expected to describe the error in words, not to repeat the title
                // "Not Found".
                Assert.Contains("player was not found", exception.Message);
            }
        }

        [Fact]
        public void SupportTicket_PostsTheRequestWithTheSessionTokenAndReadsTheTicket()
        {
            var login = new MgpTestServer.AnonymousLogin();
            // Login requests go to the login handler, and any other request gets the ticket JSON.
            using (var server = new MgpTestServer(r => login.Handle(r) ?? (200, "{\"reference_code\":\"REF-42\",\"created\":\"2024-05-06T07:08:09Z\"}")))
            {
                var services = MgpTestServices.Create(new InMemoryRsaKeyProvider());
                services.AddMgpServiceLocatorReservation(MgpServices.SupportTicket, "support");
                // The configured Game value is sent as "game" in the ticket body.
                services.AddMgpSupportTicketService(options => options.Game = "test-game");
                IServiceProvider sp = MgpTestServices.Build(services, new Dictionary<string, string> { ["auth"] = server.BaseUri + "auth", ["support"] = server.BaseUri + "support" });

                SupportTicket ticket = sp.GetRequiredService<ISupportTicketService>().CreateTicketDeferred(new SupportRequest
                {
                    Email = "player@example.com",
                    QuestionType = "billing",
                    Description = "Lost my gold.",
                }).GetResult(Timeout);

                Assert.Equal("REF-42", ticket.ReferenceCode);
                // ToUniversalTime brings Created to UTC before it is compared.
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), ticket.Created.ToUniversalTime());
                // The login requests come first, so the ticket post is the last request.
                ReceivedRequest request = server.Requests.Last();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/support/v1/ticket", request.Path);
                // The session token is sent as the raw Authorization value, and the player id as
                // X-Requested-By.
                Assert.Equal(login.Token, request.Headers["Authorization"]);
                Assert.Equal(login.PlayerId.ToString(), request.Headers["X-Requested-By"]);
                JObject json = request.Json;
                Assert.Equal("test-game", (string)json["game"]);
                Assert.Equal("player@example.com", (string)json["email"]);
                Assert.Equal("billing", (string)json["question_type"]);
                Assert.Equal("Lost my gold.", (string)json["description"]);
            }
        }
    }
}
