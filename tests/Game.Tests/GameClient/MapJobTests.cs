/*
 * Tests that drive the game's client models and service clients through a GameHarness whose remote
 * services all point at one local HTTP listener. Each test sets the listener's Handler to answer
 * as the server would and loads only the static tables it needs. It then calls a model or service,
 * settles the returned deferred, and asserts on both the recorded requests (method, path, query,
 * body, authorization) and the resulting model state. The rally test adds a feed server that
 * pushes events, and waits for their effects with SpinUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using Game.Tests.ServiceClients;
using MarchServiceClient;
using Newtonsoft.Json.Linq;
using Turbine.DependencyInjection;
using Xunit;
using ChatFeed = global::GameClient.ChatFeed;
using ChatModel = global::GameClient.ChatModel;
using MyMarchesCache = global::GameClient.MyMarchesCache;
using AllegianceModel = global::GameClient.Allegiance.AllegianceModel;
using OfferModel = global::GameClient.Allegiance.OfferModel;
using AllegiancePlayer = global::GameClient.Allegiance.AllegiancePlayer;
using RallyModel = global::GameClient.Rallies.RallyModel;
using SeatsOfPowerModel = global::GameClient.SeatsOfPower.SeatsOfPowerModel;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The map's and the players' jobs (marches, chat, allegiance, teleport, profile) as the game runs them against
    /// its servers, each answered as the server answers it.
    /// </summary>
    public class MapJobTests : IDisposable
    {
        /// <summary>
        /// Runs inside the harness's service build, after the harness's own registrations, so these
        /// models resolve the remote services, the account and the inventory cache already
        /// registered there.
        /// </summary>
        readonly GameHarness game = new GameHarness(services =>
        {
            // As RoninGame.ConfigureServices registers them (the data ids as the harness set them up).
            services.AddSingleton(DataIDService.Current);
            services.AddSingleton<ChatFeed>();
            services.AddSingleton<ChatModel>();
            services.AddSingleton<AllegianceModel>();
            services.AddSingleton<OfferModel>();
            services.AddSingleton<global::GameClient.PropertyModel>();
            services.AddSingleton<global::GameClient.HealingModel>();
            services.AddSingleton<TroopLookupService>();
            services.AddSingleton<global::GameClient.ArmyModel>();
            services.AddSingleton<global::GameClient.CameraCollectionService>();
            services.AddSingleton<MyMarchesCache>();
            services.AddSingleton<global::GameClient.PlayerModel>();
            services.AddSingleton<global::GameClient.RallyFeedEventSubscribers>();
            services.AddSingleton<RallyModel>();
            services.AddSingleton<SeatsOfPowerModel>();
            // The rally model starts its tick coroutine when initialized; no frames step it here.
            services.AddSingleton<global::Turbine.Threading.Tasks.IUnityTaskScheduler>(new NoFrameUnityTaskScheduler());
            // Called as a static extension method, with the services passed explicitly.
            global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
        });

        /// <summary>
        /// xUnit builds a new instance for each fact, so every test gets its own harness, listener
        /// and static data, and the two tables below are loaded again each time.
        /// </summary>
        public MapJobTests()
        {
            // Players read from metadata get the default house's banner and the default avatar.
            game.LoadStaticRow<BannerHouseTable>("house_default", ",\"DefaultPlayer\":true,\"BannerDesc\":{}");
            // With no names, LoadRows writes an empty table: the rows sequence is empty, so the
            // JSON is {"Objects":{}}.
            game.LoadStaticRows<AvatarTable>();
        }

        /// <summary>
        /// Stops the listener and puts back the service locator, the static data provider, the
        /// DataID service and the Resources path that the harness replaced.
        /// </summary>
        public void Dispose() => game.Dispose();

        /// <summary>
        /// The signed-in account's player id; it appears in request paths, owner ids and metadata
        /// keys.
        /// </summary>
        Guid Me => game.Account.Token.PlayerId;

        /// <summary>
        /// For one owner (id, "A") this yields
        /// {"owners":{"&lt;id&gt;":{"namespaces":{"player":{"name":"A"},"allegiance":{},"home":{},"sop":{}}}}};
        /// only the player name is filled and the other namespaces stay empty.
        /// </summary>
        static string Metadata(params (Guid id, string name)[] owners) => new JObject
        {
            ["owners"] = new JObject(owners.Select(o => new JProperty(o.id.ToString(), new JObject
            {
                ["namespaces"] = new JObject { ["player"] = new JObject { ["name"] = o.name }, ["allegiance"] = new JObject(), ["home"] = new JObject(), ["sop"] = new JObject() },
            }))),
        }.ToString();

        /// <summary>
        /// Covers the march-creation flow: the cache fetch, the POST with its loadout, then the
        /// cache gaining the returned march.
        /// </summary>
        [Fact]
        public void Create_march_posts_the_loadout_and_the_march_joins_my_marches_with_the_troops_that_stayed()
        {
            var spearmen = DataID.GetOrCreate("troop_spearmen");
            string march = "{\"id\":7,\"state\":\"MARCHING\",\"march_type\":\"monster-combat\",\"owner_id\":\"" + Me + "\",\"map_id\":\"1\"," +
                "\"origin\":{\"x\":14,\"y\":10,\"w\":2,\"h\":2},\"destination\":{\"x\":20,\"y\":12,\"w\":1,\"h\":1},\"destination_node_id\":1234," +
                "\"last_state_change\":\"2030-01-01T00:00:00Z\",\"next_state_change\":\"2030-01-01T00:00:06Z\"}";
            // A GET answers the cache's march fetch with an empty list. Any other method answers
            // the create: item 9 is left with 20 spearmen in the army bag, and the march has id 7
            // and node 1234.
            game.Server.Handler = r => r.Method == "GET"
                ? (200, "{\"marches\":[],\"metadata\":{\"owners\":{}}}")
                : (200, "{\"inventory\":" + game.InventoryAnswer("army", new InventoryItem { id = 9, item_def = spearmen, quantity = 20 }) + ",\"march\":" + march + "}");
            game.LoadStaticRows<TroopTable>();
            game.LoadStaticRows<TrapTable>();
            var cache = game.Get<MyMarchesCache>();
            // Settling the fetch first makes it request 0, so the create becomes request 1. The
            // cache also starts from an empty list, which is why exactly one march is expected
            // later.
            Assert.True(cache.GetMyMarchesDeferred().Settle().IsSucceeded);
            var request = new CreateMarchRequest("monster-combat",
                new List<MarchingTroopData> { new MarchingTroopData { troopDef = spearmen.ID, quantity = 40 } }, 1234);

            var promise = game.Get<IMarchService>().CreateMarchDeferred(request).Settle();
            // CreateMarchUtils.UpdateMarchRenderers: the march joins the player's marches.
            cache.AddMarch(promise.Result.march);

            // Index 1 is the create: index 0 is the GET from the cache fetch above.
            var sent = game.Server.Requests[1];
            Assert.Equal("POST", sent.Method);
            Assert.Equal($"/v1/player/{Me}/march", sent.Path);
            var body = JObject.Parse(sent.Body);
            Assert.Equal("monster-combat", (string)body["march_type"]);
            // 40 is the quantity from the request's single loadout entry, not the 20 the server
            // reports afterwards.
            Assert.Equal(40, (long)body["loadout"][0]["quantity"]);
            Assert.Equal(1234, (long)body["destination_node_id"]);
            // The cache reads item 9 as 20, the count from the create's inventory answer.
            Assert.True(game.Get<InventoryCache>().TryGetItem(9, out var stayed));
            Assert.Equal(20, stayed.quantity);
            // An empty fetched list plus the one added march leaves exactly one active march.
            var mine = Assert.Single(cache.MyActiveMarches);
            Assert.Equal(7, mine.id);
            Assert.Equal("MARCHING", mine.state);
            Assert.Equal(1234, mine.destinationNodeId);
        }

        /// <summary>
        /// Follows a rally end to end: its creation, the feed's create and join events, and the
        /// model rebuilding the rally with both marches after each refresh.
        /// </summary>
        [Fact]
        public void Rally_created_and_joined_shows_in_the_rally_model_with_its_owner_march_and_both_marches()
        {
            // The two feed ids let the handler tell persistent and non-persistent subscriptions
            // apart, and let each pushed event target one of them.
            Guid ally = Guid.NewGuid(), persistentFeed = Guid.NewGuid(), nonPersistentFeed = Guid.NewGuid();
            var spearmen = DataID.GetOrCreate("troop_spearmen");
            // The spearmen row lets the march troop entries refer to a loaded troop; each owner
            // sends 10 of them.
            game.LoadStaticRows<TroopTable>(spearmen.Name);
            game.LoadStaticRows<TrapTable>();
            // The harness maps the ripcord to enabled for "dev" and then sets "dev" as the
            // environment.
            game.EnableRipcords("ripcord_Rally");
            // The player's id is the owner id of rally march 1, which the assertions expect to
            // read as the player's own rally.
            game.Get<global::GameClient.PlayerModel>().MyPlayer = new global::GameClient.PlayerInfo { PlayerId = Me };
            // Builds a RALLY_WAIT march JSON with the given id, owner and type. The rally text is
            // spliced in as its final fields, so it must begin with a field, not a comma.
            string March(long id, Guid owner, string type, string rally) => "{\"id\":" + id + ",\"state\":\"RALLY_WAIT\",\"march_type\":\"" + type + "\",\"owner_id\":\"" + owner +
                "\",\"map_id\":\"1\",\"origin\":{\"x\":14,\"y\":10,\"w\":2,\"h\":2},\"destination\":{\"x\":20,\"y\":12,\"w\":1,\"h\":1}," +
                "\"last_state_change\":\"2030-01-01T00:00:00Z\",\"next_state_change\":\"2030-01-01T00:02:00Z\"," + rally + "}";
            // March 1 is the player's rally, with 4 slots; used is 0 before the ally joins and 1
            // after.
            string Owned(int used) => March(1, Me, "monster-combat", "\"max_rally_slots\":4,\"used_rally_slots\":" + used);
            // March 2 is the ally's join-rally march, linked to the rally through rally_march_id
            // 1.
            string joined = March(2, ally, "join-rally", "\"rally_march_id\":1");
            // Decides whether /v1/rally/1 answers with only the owner's march or with both
            // marches.
            bool allyJoined = false;
            // Gives one owner's troops as 10 spearmen; the rally answer lists both owners, for 20
            // in total.
            string Troops(Guid owner) => "\"" + owner + "\":[{\"troop_def\":" + spearmen.ID + ",\"quantity\":10}]";
            // Disposed only after the finally block below has disposed the feed service.
            using (var feedServer = new LocalFeedServer(Me))
            {
                // Replaces the harness's mapping for the feed service only, so feed connections
                // reach this server while every other service still reaches the main listener.
                game.Get<global::Turbine.Mgp.IMgpServiceLocator>()[FeedServiceClient.FeedService.ServiceId] = feedServer.BaseUri;
                var feed = game.Get<FeedServiceClient.FeedService>();
                game.Server.Handler = r =>
                {
                    // Each subscription request is acknowledged on the feed with a subscribe
                    // message echoing its command_id. The feed id is the persistent one when the
                    // path ends in "/persistent" and the non-persistent one otherwise, and the
                    // HTTP answer is a bodiless 204.
                    if (r.Path.Contains("/subscription/"))
                    {
                        // The rally service acknowledges each channel's subscription on the player's feed socket.
                        feedServer.Push(new JObject
                        {
                            ["type"] = "subscribe",
                            ["feed_id"] = (r.Path.EndsWith("/persistent") ? persistentFeed : nonPersistentFeed).ToString(),
                            ["categories"] = new JArray("rally"),
                            ["data"] = new JObject { ["command_id"] = JObject.Parse(r.Body)["command_id"] },
                        });
                        return (204, null);
                    }
                    // A POST creates the rally and returns march 1 with an empty army inventory.
                    // /v1/rally/1 returns the marches and troops for the current allyJoined state,
                    // and any other request gets an empty march list.
                    return r.Method == "POST" ? (200, "{\"inventory\":" + game.InventoryAnswer("army") + ",\"march\":" + Owned(0) + "}")
                        : r.Path == "/v1/rally/1" ? (200, "{\"marches\":[" + (allyJoined ? Owned(1) + "," + joined : Owned(0)) + "],\"troops\":{" + Troops(Me) + "," + Troops(ally) + "},\"metadata\":" + Metadata((Me, "Ned"), (ally, "Jon")) + "}")
                        : (200, "{\"marches\":[],\"metadata\":{\"owners\":{}}}");
                };
                // The finally block disposes the feed service even if an assertion fails, and does
                // so before the using block shuts its server down.
                try
                {
                    // RoninGame initializes the model and subscribes the rally feeds once the city has loaded.
                    var model = game.Get<RallyModel>();
                    // Initializing starts the rally tick coroutine, which
                    // NoFrameUnityTaskScheduler accepts and never steps.
                    model.Initialize();
                    // Fetches the marches; the handler's fallback answers it with an empty list.
                    Assert.True(game.Get<MyMarchesCache>().GetMyMarchesDeferred().Settle().IsSucceeded);
                    // Succeeds once each channel subscription is acknowledged through the
                    // handler's pushed subscribe messages.
                    Assert.True(game.Get<global::GameClient.RallyFeedEventSubscribers>().SubscribeToFeedDeferred().Settle().IsSucceeded);
                    // CreateMarchUtils.CreateRally: the rally march joins the player's marches.
                    var created = game.Get<IMarchService>().CreateRallyDeferred(new CreateRallyRequest("monster-combat",
                        new List<MarchingTroopData> { new MarchingTroopData { troopDef = spearmen.ID, quantity = 10 } }, 1234, null, 0, 120)).Settle();
                    game.Get<MyMarchesCache>().AddMarch(created.Result.march);
                    // The server announces the rally on the persistent rally feed.
                    feedServer.Push(new JObject
                    {
                        ["feed_id"] = persistentFeed.ToString(), ["category"] = "rally", ["event_id"] = 1, ["created"] = "2030-01-01T00:00:00Z",
                        ["data"] = new JObject { ["type"] = "rally_create", ["march_id"] = 1 },
                    });
                    // The create event arrives through the feed socket, so the test polls for up
                    // to ten seconds; the string is the failure message.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => model.ActiveRallies.Count > 0, TimeSpan.FromSeconds(10)), "no rally reached the model");

                    // The rally panel refreshes the dirty rallies when it opens (ActiveRallyPanelview.OnEnable) and
                    // rebuilds its lists when the model reports them updated.
                    bool updated = false;
                    // Subscribing before the refresh catches the event even if it is raised before
                    // UpdateAllDirtyRallies returns.
                    model.RalliesUpdated += () => updated = true;
                    // The refresh fetches /v1/rally/1, which at this point answers with the
                    // owner's march alone.
                    Assert.True(model.UpdateAllDirtyRallies());

                    Assert.True(System.Threading.SpinWait.SpinUntil(() => updated, TimeSpan.FromSeconds(10)), "the rallies were not updated");
                    var rally = Assert.Single(model.ActiveRallies);

                    // The ally joins: the server announces it on the non-persistent rally feed and the panel refreshes again.
                    allyJoined = true;
                    // allyJoined was set before the push, so the refresh that follows sees both
                    // marches; resetting updated means the next wait only counts a new raise.
                    updated = false;
                    feedServer.Push(new JObject
                    {
                        ["feed_id"] = nonPersistentFeed.ToString(), ["category"] = "rally", ["event_id"] = 1, ["created"] = "2030-01-01T00:00:01Z",
                        ["data"] = new JObject { ["type"] = "rally_join", ["march_id"] = 1 },
                    });
                    // The join event should mark the existing rally dirty. The same rally object
                    // is checked here, not a new one.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => rally.Dirty, TimeSpan.FromSeconds(10)), "the join did not reach the rally");
                    Assert.True(model.UpdateAllDirtyRallies());
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => updated, TimeSpan.FromSeconds(10)), "the rallies were not updated");
                    // The last request is the refresh of rally 1, made after the join.
                    Assert.Equal("/v1/rally/1", game.Server.Requests.Last().Path);
                    Assert.Equal(1, rally.OwnerMarch.March.id);
                    // Reads 1 from Owned(1), the answer given once allyJoined is true.
                    Assert.Equal(1, rally.OwnerMarch.March.RallySlotsUsed);
                    Assert.True(rally.IsMyRally);
                    // The owner's march comes first, in the order the server listed them.
                    Assert.Equal(new long[] { 1, 2 }, rally.Marches.Select(m => m.March.id));
                    Assert.Equal(2, rally.MarchCount);
                    Assert.Equal("Jon", rally.Marches[1].Metadata.Player.Name);
                    // 10 spearmen from each of the two owners gives 20.
                    Assert.Equal(20, rally.TotalTroopCount);
                }
                finally
                {
                    (feed as IDisposable)?.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks that the seats of power model fetches one seat's owner and resolves the owner's
        /// name and ownership.
        /// </summary>
        [Fact]
        public void Seats_of_power_model_reads_a_seat_with_its_owner()
        {
            var seat = DataID.GetOrCreate("sop_old_keep");
            // The game constant table is always present, so these two rows are merged into the
            // loaded table rather than written to a new file.
            game.LoadStaticTable<GameConstantTable>(("SoPRequestGracePeriod", new { Value = 1 }), ("SoPRequestMaxSize", new { Value = 10 }));
            // The anonymous object's fields are serialized into the row, and its DataID values are
            // written whole.
            game.LoadStaticTable<SeatOfPowerTable>((seat.Name, new { Enabled = true, Banner = DataID.GetOrCreate("house_default"), OwnerName = "SOP_OLD_KEEP_OWNER",
                OwnerTitle = DataID.GetOrCreate("title_old_keep_lord") }));
            game.LoadStaticRows<KingdomMetaDataTable>();
            game.LoadStaticRows<TitleMetadataTable>("title_old_keep_lord");
            game.Get<global::GameClient.PlayerModel>().MyPlayer = new global::GameClient.PlayerInfo { PlayerId = Me };
            // Every request gets the same answer: the seat is owned by the player, with the
            // player's id also used as the allegiance id.
            game.Server.Handler = r => (200, "{\"seats\":{\"" + seat.ID + "\":{\"owner\":{\"player_id\":\"" + Me + "\",\"allegiance_id\":\"" + Me + "\"}}},\"metadata\":" + Metadata((Me, "Ned")) + "}");
            var model = game.Get<SeatsOfPowerModel>();

            // The seat's detail panel (SeatOfPowerDetailManager) asks the model for the seat it shows.
            Assert.True(model.UpdateSeatDataIfNeededDeferred(seat).Settle().IsSucceeded);

            // Exactly one request was made, so the model fetched the seat once.
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("/v1/location", request.Path);
            // The seat is requested by its numeric DataID in the query.
            Assert.Contains("seats=" + seat.ID, request.Query);
            Assert.True(model.TryGetEntry(seat, out var entry));
            Assert.Equal(Me, entry.OwnerIID);
            Assert.Equal("Ned", entry.OwnerName);
            // The owner id equals the signed-in player's id.
            Assert.True(entry.OwnedByMe);
        }

        /// <summary>
        /// Checks map search: the area request, and the answer's nodes split by kind with owner
        /// metadata attached.
        /// </summary>
        [Fact]
        public void Map_search_asks_for_the_area_and_sorts_the_nodes_by_kind_with_their_owners()
        {
            game.LoadStaticRows<MonstersTable>("npc_bandits");
            game.LoadStaticRows<SeatOfPowerTable>();
            game.LoadStaticRows<ResourcesSharedDataTable>();
            // Two nodes: the player's own castle at (14,10), and a level-3 bandit camp with no
            // owner.
            game.Server.Handler = r => (200, "{\"nodes\":[{\"node_id\":1,\"node_def\":" + ReservedDataID.PlayerCastle.ID + ",\"owner_id\":\"" + Me + "\",\"level\":1," +
                "\"location\":{\"x\":14,\"y\":10,\"w\":2,\"h\":2}},{\"node_id\":1000000,\"node_def\":" + DataID.GetOrCreate("npc_bandits").ID + ",\"level\":3," +
                "\"location\":{\"x\":20,\"y\":12,\"w\":1,\"h\":1}}],\"metadata\":" + Metadata((Me, "Ned")) + "}");

            // The rect is 0,0,30,40, and the query is expected to carry w=30.
            var promise = game.Get<MapServiceClient.IMapService>().SearchMapDeferred(1, new global::GameShared.Map.MapRect(0, 0, 30, 40)).Settle();

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("/v1/map/1/node", request.Path);
            Assert.Contains("w=30", request.Query);
            // The castle lands in PlayerNodes and the bandit node in MonsterCamps, each expected
            // once.
            var keep = Assert.Single(promise.Result.PlayerNodes);
            Assert.Equal(Me, keep.Owner);
            Assert.Equal(14, keep.Extents.X);
            Assert.Equal(3, Assert.Single(promise.Result.MonsterCamps).Level);
            Assert.Equal("Ned", promise.Result.metadata.Owners[Me].Player.Name);
        }

        /// <summary>
        /// Checks that sending to the kingdom channel posts the typed text with the account's token
        /// and empties the message box.
        /// </summary>
        [Fact]
        public void Send_kingdom_chat_posts_the_typed_message_and_clears_the_box()
        {
            game.Server.Handler = r => (200, "{\"event_id\":1}");
            var model = game.Get<ChatModel>();
            model.ActiveChannel = ChatFeed.Channel.Kingdom;
            model.Message = "winter is coming";

            // The command's work may finish after Execute returns, so the wait below lasts until a
            // request is recorded and SendingMessage is false again.
            model.SendMessageCommand.Execute(null);

            Assert.True(System.Threading.SpinWait.SpinUntil(() => game.Server.Requests.Count > 0 && !model.SendingMessage, TimeSpan.FromSeconds(10)));
            var request = game.Server.Requests[0];
            Assert.Equal("POST", request.Method);
            Assert.Equal("/v1/kingdom", request.Path);
            Assert.Equal("winter is coming", (string)JObject.Parse(request.Body)["message"]);
            // The header must equal the raw token of the signed-in account.
            Assert.Equal(game.Account.Token.RawToken, request.Authorization);
            Assert.Equal(string.Empty, model.Message);
        }

        /// <summary>
        /// Checks that a vassal invite is posted to the vassal/liege path and appears afterwards
        /// among the sent offers with the vassal's metadata.
        /// </summary>
        [Fact]
        public void Invite_vassal_posts_the_offer_and_the_sent_invite_is_listed_with_the_vassal()
        {
            Guid vassal = Guid.NewGuid();
            // The liege id in the offer path comes from this allegiance.
            game.Get<AllegianceModel>().MyAllegiance = new AllegiancePlayer { PlayerID = Me };
            // The POST gets 201 with an empty body; every GET returns one pending INVITE from the
            // player to the vassal.
            game.Server.Handler = r => r.Method == "POST" ? (201, "{}")
                : (200, "{\"offers\":[{\"vassal_id\":\"" + vassal + "\",\"liege_id\":\"" + Me + "\",\"type\":\"INVITE\",\"status\":\"PENDING\"}],\"metadata\":" + Metadata((vassal, "Jon")) + "}");
            var offers = game.Get<OfferModel>();

            Assert.True(offers.InviteVassal(vassal).Settle().IsSucceeded);
            // The model reloads its lists after the "invite sent" cookie, which needs the scene's notification
            // queue; the test makes that reload itself.
            var reload = offers.GetMyOffersDeferred().Settle();
            // The exception text becomes the assertion message if the reload fails.
            Assert.True(reload.IsSucceeded, reload.Exception?.ToString());

            // Request 0 is the invite POST, made before the reload's GET.
            var offer = game.Server.Requests[0];
            Assert.Equal("POST", offer.Method);
            Assert.Equal($"/v1/offer/vassal/{vassal}/liege/{Me}", offer.Path);
            Assert.Equal("INVITE", (string)JObject.Parse(offer.Body)["offer_type"]);
            var sent = Assert.Single(offers.SentOffers);
            Assert.Equal(vassal, sent.offer.VassalId);
            Assert.Equal("Jon", sent.Metadata.Player.Name);
        }

        /// <summary>
        /// Checks that the allegiance refresh builds the liege chain and the vassal list from the
        /// per-player pledge records.
        /// </summary>
        [Fact]
        public void My_allegiance_reads_the_liege_chain_and_the_vassals_from_the_pledges()
        {
            Guid liege = Guid.NewGuid(), vassal = Guid.NewGuid();
            // One player's record: their liege id and 5 slots.
            string Info(Guid l) => "{\"liege_id\":\"" + l + "\",\"slots\":5}";
            // The player's liege is liege; liege's liege is Guid.Empty, which makes liege the head
            // of the chain; the vassal's liege is the player.
            game.Server.Handler = r => (200, "{\"players\":{\"" + Me + "\":" + Info(liege) + ",\"" + liege + "\":" + Info(Guid.Empty) + ",\"" + vassal + "\":" + Info(Me) + "}," +
                "\"metadata\":" + Metadata((Me, "Ned"), (liege, "Robert"), (vassal, "Jon")) + "}");

            // GetMyAllegianceDeferred's refresh, without the seats of power it fetches alongside.
            var promise = game.Get<AllegianceModel>().UpdateAllegianceDeferred(new AllegiancePlayer { PlayerID = Me }, false).Settle();

            // The pledge records come from the player's own path.
            Assert.Equal($"/v1/player/{Me}", game.Server.Requests[0].Path);
            var me = promise.Result;
            Assert.Equal(liege, me.LiegeID);
            // The player sits one step below the chain's head, and the model reports this as tier
            // 2.
            Assert.Equal(2, me.Tier);
            Assert.Equal("Robert", me.AllegianceLeader.PlayerName);
            Assert.Equal("Jon", Assert.Single(me.Bannermen.Vassals).PlayerName);
        }

        /// <summary>
        /// Checks that the advanced teleport PATCHes the home with the item and location, and that
        /// the spent item leaves the inventory cache.
        /// </summary>
        [Fact]
        public void Advanced_teleport_patches_the_home_with_the_item_and_the_spent_item_leaves_the_inventory()
        {
            var teleport = ReservedDataID.AdvancedTeleportItem;
            // The answer's inventory holds item 3 flagged is_deleted, which is how the spent
            // teleport item is reported.
            var inventory = JObject.Parse(game.InventoryAnswer("item", new InventoryItem { id = 3, item_def = teleport, quantity = 1 }));
            inventory["owners"][Me.ToString()]["item"][0]["is_deleted"] = true;
            game.Server.Handler = r => (200, new JObject { ["inventory_response"] = inventory, ["teleport_response"] = new JObject { ["location"] = new JObject { ["x"] = 50, ["y"] = 60 }, ["node_id"] = 2 } }.ToString());
            var cache = game.Get<InventoryCache>();
            // The cache first holds item 3 without the flag, so its removal afterwards can be
            // observed.
            cache.UpdateInventory(JObject.Parse(game.InventoryAnswer("item", new InventoryItem { id = 3, item_def = teleport, quantity = 1 })).ToObject<InventoryResponse>());

            var promise = game.Get<ItemServiceClient.ItemService>().AdvancedTeleportDeferred(1, new ItemServiceClient.TeleportPoint { X = 50, Y = 60 }).Settle();
            // AdvancedTeleportConfirmationData.Teleport hands the answer's inventory to the cache.
            cache.UpdateInventory(promise.Result.InventoryResult, InventoryUpdateType.DirectUpdate);

            // Only the PATCH is recorded: the cache update above made no request.
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("PATCH", request.Method);
            Assert.Equal($"/v1/player/{Me}/home", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(teleport.ID, (long)body["item_def"]);
            Assert.Equal(50, (int)body["location"]["x"]);
            // Node 2 comes from the teleport_response half of the answer.
            Assert.Equal(2, promise.Result.TeleportResult.NodeID);
            Assert.False(cache.TryGetItem(3, out _));
        }

        /// <summary>
        /// Checks that a banner string of part values reads back as the table rows with matching
        /// Value fields.
        /// </summary>
        [Fact]
        public void Player_info_banner_saved_as_part_values_reads_back_as_those_parts()
        {
            // Each banner part row carries the Value that the banner string refers to.
            game.LoadStaticRow<BannerBackgroundTable>("banner_background_stripes", ",\"Value\":2");
            game.LoadStaticRow<BannerSigilTable>("banner_sigil_lion", ",\"Value\":2");
            game.LoadStaticRow<BannerColorTable>("banner_color_gold", ",\"Value\":3");
            game.LoadStaticRows<EquipmentSlotTable>();
            // The five comma-separated numbers are matched against the loaded Value fields; the
            // assertions expect the stripes background, the lion sigil and the gold color.
            game.Server.Handler = r => (200, "{\"name\":\"Ned\",\"banner\":\"2,2,3,3,3\",\"paperdoll_bag\":[]}");

            var promise = game.Get<GamePlayerInfoServiceClient.GamePlayerInfoService>().GetMyPlayerInfoDeferred().Settle();
            // PlayerModel.UpdateMyPlayerInfoDeferred copies the answer into the player the game shows.
            var me = new global::GameClient.PlayerInfo();
            // Copy builds BannerDescription from the answer's banner string.
            me.Copy(promise.Result);

            Assert.Equal($"/v1/player/{Me}/info", game.Server.Requests[0].Path);
            // A valid configuration means every part value matched a loaded row.
            Assert.False(me.BannerDescription.InvalidConfiguration);
            Assert.Equal("banner_background_stripes", me.BannerDescription.Background.Name);
            Assert.Equal("banner_sigil_lion", me.BannerDescription.Sigil.Name);
            Assert.Equal("banner_color_gold", me.BannerDescription.ColorSigil.Name);
        }
    }
}
