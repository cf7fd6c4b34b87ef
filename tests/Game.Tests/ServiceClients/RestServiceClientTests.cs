/*
 * Tests the activity scheduler and allegiance REST clients against a local HTTP server whose
 * handler returns a chosen status code and body, and which records each request it receives. The
 * constructor builds a service provider that maps both service ids to that server and registers
 * both clients, all tied to a signed-in account whose token supplies the player id and the
 * Authorization value. Each test sets the handler, calls one Deferred method, settles the promise,
 * and then checks either the result or the status carried by the GameException. Successful calls
 * also check the single recorded request's method, path, query, body and header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActivitySchedulerServiceClient;
using AllegianceServiceClient;
using GameShared;
using Newtonsoft.Json.Linq;
using OfferServiceClient;
using Turbine.DependencyInjection;
using Xunit;

namespace Game.Tests.ServiceClients
{
    /// <summary>
    /// The REST service clients against a listener on 127.0.0.1: each reaches its service by name
    /// through the service locator, with the session token as the Authorization header.
    /// </summary>
    public class RestServiceClientTests : IDisposable
    {
        /// <summary>
        /// Dispose releases the listener after each test; xUnit builds a new instance per test, so
        /// each test has its own server and its own request list.
        /// </summary>
        readonly LocalHttpServer server = new LocalHttpServer();
        /// <summary>
        /// Its token's PlayerId appears in the calendar path, and its RawToken is expected verbatim
        /// as the Authorization header.
        /// </summary>
        readonly SignedInAccountService account = new SignedInAccountService();
        readonly IServiceProvider services;

        public RestServiceClientTests()
        {
            // Both service ids point at the same server, so what answers a call depends only on
            // the test's Handler, not on which client made it.
            var endpoints = new Dictionary<string, Uri>
            {
                { ActivitySchedulerService.ServiceId, server.BaseUri },
                { AllegianceService.ServiceId, server.BaseUri },
            };
            services = ServiceClientWiring.Build(account, endpoints, s =>
            {
                s.AddSingleton<ActivitySchedulerService>();
                s.AddSingleton<AllegianceService>();
            });
        }

        public void Dispose() => server.Dispose();

        [Fact]
        public void Get_calendar_reads_the_players_activities_sorted_and_announces_them()
        {
            // The response lists id 2 (sort_order 5) before id 1 (sort_order 1), so the expected
            // order 1, 2 differs from the response order and shows that the client reorders the
            // activities.
            server.Handler = r => (200,
                "{\"activities\":[{\"activity_id\":2,\"sort_order\":5,\"name\":\"late\"}," +
                "{\"activity_id\":1,\"sort_order\":1,\"name\":\"early\"}]}");
            var calendarService = services.Get<ActivitySchedulerService>();
            ActivitiesUpdatedEventArgs announced = null;
            // Captures the event arguments so the test can check that the event carries the same
            // list instance the promise returns.
            calendarService.ActivitiesUpdated += (s, e) => announced = e;

            // Once Settle returns, the promise's outcome is read straight away, with no waiting.
            var promise = calendarService.GetCalendarDeferred(OfferService.KnownStorePlatform.google).Settle();

            // Passing the exception text as the message makes a failed assertion show why the call
            // failed.
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            Assert.Equal(new long[] { 1, 2 }, promise.Result.ScheduledActivities.Select(a => a.ActivityId));
            Assert.Same(promise.Result.ScheduledActivities, announced?.Activities);
            var request = Assert.Single(server.Requests);
            Assert.Equal("GET", request.Method);
            // The player id comes from the account's token, and the store platform enum value
            // appears by name in the query string.
            Assert.Equal($"/v1/calendar/{account.Token.PlayerId}", request.Path);
            Assert.Equal("?platform=google", request.Query);
            Assert.Equal(account.Token.RawToken, request.Authorization);
        }

        [Fact]
        public void Create_offer_posts_the_offer_type_and_reports_created()
        {
            // A 201 with no body; the Created result can only come from the status code.
            server.Handler = r => (201, null);
            Guid vassal = Guid.NewGuid(), liege = Guid.NewGuid();

            var promise = services.Get<AllegianceService>().CreateOfferDeferred(vassal, liege, "pledge").Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            Assert.Equal(AllegianceService.CreateOfferStatus.Created, promise.Result);
            var request = Assert.Single(server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/offer/vassal/{vassal}/liege/{liege}", request.Path);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal("pledge", (string)JObject.Parse(request.Body)["offer_type"]);
            Assert.Equal(account.Token.RawToken, request.Authorization);
        }

        [Fact]
        public void Create_offer_refused_with_a_conflict_fails_with_the_allegiance_error()
        {
            // A 409 whose errorCode is ERROR_COOLDOWN maps to CooldownError. Another 409 code maps
            // to Unhandled in the accept test, so the mapping reads errorCode and not just the
            // status.
            server.Handler = r => (409,
                "{\"errorCode\":\"ERROR_COOLDOWN\",\"httpStatus\":409,\"title\":\"cooling down\"}");

            var promise = services.Get<AllegianceService>().CreateOfferDeferred(Guid.NewGuid(), Guid.NewGuid(), "pledge").Settle();

            Assert.True(promise.IsFailed);
            var error = Assert.IsType<GameException<AllegianceService.CreateOfferStatus>>(promise.Exception);
            Assert.Equal(AllegianceService.CreateOfferStatus.CooldownError, error.status);
        }

        [Fact]
        public void Accept_offer_refused_with_an_unlisted_conflict_fails_as_unhandled()
        {
            // ERROR_OFFER_EXPIRED is not one of the codes the accept call maps, so the same 409
            // status yields Unhandled.
            server.Handler = r => (409,
                "{\"errorCode\":\"ERROR_OFFER_EXPIRED\",\"httpStatus\":409,\"title\":\"expired\"}");

            var promise = services.Get<AllegianceService>().AcceptOfferDeferred(Guid.NewGuid(), Guid.NewGuid()).Settle();

            Assert.True(promise.IsFailed);
            var error = Assert.IsType<GameException<AllegianceService.AcceptOfferStatus>>(promise.Exception);
            Assert.Equal(AllegianceService.AcceptOfferStatus.Unhandled, error.status);
            Assert.Equal("PUT", Assert.Single(server.Requests).Method);
        }

        [Fact]
        public void Delete_offer_refused_as_a_bad_request_fails_as_unhandled()
        {
            // A 400 with an error body still fails, and its status is Unhandled rather than a
            // specific delete status.
            server.Handler = r => (400,
                "{\"errorCode\":\"ERROR_INVALID_REQUEST\",\"httpStatus\":400,\"title\":\"bad request\"}");

            var promise = services.Get<AllegianceService>().DeleteOfferDeferred(Guid.NewGuid(), Guid.NewGuid()).Settle();

            Assert.True(promise.IsFailed);
            var error = Assert.IsType<GameException<AllegianceService.DeleteOfferStatus>>(promise.Exception);
            Assert.Equal(AllegianceService.DeleteOfferStatus.Unhandled, error.status);
        }
    }
}
