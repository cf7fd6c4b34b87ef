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

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The map's and the players' jobs (marches, chat, allegiance, teleport, profile) as the game runs them against
    /// its servers, each answered as the server answers it.
    /// </summary>
    public class MapJobTests : IDisposable
    {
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
            global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
        });

        public MapJobTests()
        {
            // Players read from metadata get the default house's banner and the default avatar.
            game.LoadStaticRow<BannerHouseTable>("house_default", ",\"DefaultPlayer\":true,\"BannerDesc\":{}");
            game.LoadStaticRows<AvatarTable>();
        }

        public void Dispose() => game.Dispose();

        Guid Me => game.Account.Token.PlayerId;

        static string Metadata(params (Guid id, string name)[] owners) => new JObject
        {
            ["owners"] = new JObject(owners.Select(o => new JProperty(o.id.ToString(), new JObject
            {
                ["namespaces"] = new JObject { ["player"] = new JObject { ["name"] = o.name }, ["allegiance"] = new JObject(), ["home"] = new JObject(), ["sop"] = new JObject() },
            }))),
        }.ToString();

        [Fact]
        public void Create_march_posts_the_loadout_and_the_march_joins_my_marches_with_the_troops_that_stayed()
        {
            var spearmen = DataID.GetOrCreate("troop_spearmen");
            string march = "{\"id\":7,\"state\":\"MARCHING\",\"march_type\":\"monster-combat\",\"owner_id\":\"" + Me + "\",\"map_id\":\"1\"," +
                "\"origin\":{\"x\":14,\"y\":10,\"w\":2,\"h\":2},\"destination\":{\"x\":20,\"y\":12,\"w\":1,\"h\":1},\"destination_node_id\":1234," +
                "\"last_state_change\":\"2030-01-01T00:00:00Z\",\"next_state_change\":\"2030-01-01T00:00:06Z\"}";
            game.Server.Handler = r => r.Method == "GET"
                ? (200, "{\"marches\":[],\"metadata\":{\"owners\":{}}}")
                : (200, "{\"inventory\":" + game.InventoryAnswer("army", new InventoryItem { id = 9, item_def = spearmen, quantity = 20 }) + ",\"march\":" + march + "}");
            game.LoadStaticRows<TroopTable>();
            game.LoadStaticRows<TrapTable>();
            var cache = game.Get<MyMarchesCache>();
            Assert.True(cache.GetMyMarchesDeferred().Settle().IsSucceeded);
            var request = new CreateMarchRequest("monster-combat",
                new List<MarchingTroopData> { new MarchingTroopData { troopDef = spearmen.ID, quantity = 40 } }, 1234);

            var promise = game.Get<IMarchService>().CreateMarchDeferred(request).Settle();
            // CreateMarchUtils.UpdateMarchRenderers: the march joins the player's marches.
            cache.AddMarch(promise.Result.march);

            var sent = game.Server.Requests[1];
            Assert.Equal("POST", sent.Method);
            Assert.Equal($"/v1/player/{Me}/march", sent.Path);
            var body = JObject.Parse(sent.Body);
            Assert.Equal("monster-combat", (string)body["march_type"]);
            Assert.Equal(40, (long)body["loadout"][0]["quantity"]);
            Assert.Equal(1234, (long)body["destination_node_id"]);
            Assert.True(game.Get<InventoryCache>().TryGetItem(9, out var stayed));
            Assert.Equal(20, stayed.quantity);
            var mine = Assert.Single(cache.MyActiveMarches);
            Assert.Equal(7, mine.id);
            Assert.Equal("MARCHING", mine.state);
            Assert.Equal(1234, mine.destinationNodeId);
        }

        [Fact]
        public void Map_search_asks_for_the_area_and_sorts_the_nodes_by_kind_with_their_owners()
        {
            game.LoadStaticRows<MonstersTable>("npc_bandits");
            game.LoadStaticRows<SeatOfPowerTable>();
            game.LoadStaticRows<ResourcesSharedDataTable>();
            game.Server.Handler = r => (200, "{\"nodes\":[{\"node_id\":1,\"node_def\":" + ReservedDataID.PlayerCastle.ID + ",\"owner_id\":\"" + Me + "\",\"level\":1," +
                "\"location\":{\"x\":14,\"y\":10,\"w\":2,\"h\":2}},{\"node_id\":1000000,\"node_def\":" + DataID.GetOrCreate("npc_bandits").ID + ",\"level\":3," +
                "\"location\":{\"x\":20,\"y\":12,\"w\":1,\"h\":1}}],\"metadata\":" + Metadata((Me, "Ned")) + "}");

            var promise = game.Get<MapServiceClient.IMapService>().SearchMapDeferred(1, new global::GameShared.Map.MapRect(0, 0, 30, 40)).Settle();

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("/v1/map/1/node", request.Path);
            Assert.Contains("w=30", request.Query);
            var keep = Assert.Single(promise.Result.PlayerNodes);
            Assert.Equal(Me, keep.Owner);
            Assert.Equal(14, keep.Extents.X);
            Assert.Equal(3, Assert.Single(promise.Result.MonsterCamps).Level);
            Assert.Equal("Ned", promise.Result.metadata.Owners[Me].Player.Name);
        }

        [Fact]
        public void Send_kingdom_chat_posts_the_typed_message_and_clears_the_box()
        {
            game.Server.Handler = r => (200, "{\"event_id\":1}");
            var model = game.Get<ChatModel>();
            model.ActiveChannel = ChatFeed.Channel.Kingdom;
            model.Message = "winter is coming";

            model.SendMessageCommand.Execute(null);

            Assert.True(System.Threading.SpinWait.SpinUntil(() => game.Server.Requests.Count > 0 && !model.SendingMessage, TimeSpan.FromSeconds(10)));
            var request = game.Server.Requests[0];
            Assert.Equal("POST", request.Method);
            Assert.Equal("/v1/kingdom", request.Path);
            Assert.Equal("winter is coming", (string)JObject.Parse(request.Body)["message"]);
            Assert.Equal(game.Account.Token.RawToken, request.Authorization);
            Assert.Equal(string.Empty, model.Message);
        }

        [Fact]
        public void Invite_vassal_posts_the_offer_and_the_sent_invite_is_listed_with_the_vassal()
        {
            Guid vassal = Guid.NewGuid();
            game.Get<AllegianceModel>().MyAllegiance = new AllegiancePlayer { PlayerID = Me };
            game.Server.Handler = r => r.Method == "POST" ? (201, "{}")
                : (200, "{\"offers\":[{\"vassal_id\":\"" + vassal + "\",\"liege_id\":\"" + Me + "\",\"type\":\"INVITE\",\"status\":\"PENDING\"}],\"metadata\":" + Metadata((vassal, "Jon")) + "}");
            var offers = game.Get<OfferModel>();

            Assert.True(offers.InviteVassal(vassal).Settle().IsSucceeded);
            // The model reloads its lists after the "invite sent" cookie, which needs the scene's notification
            // queue; the test makes that reload itself.
            var reload = offers.GetMyOffersDeferred().Settle();
            Assert.True(reload.IsSucceeded, reload.Exception?.ToString());

            var offer = game.Server.Requests[0];
            Assert.Equal("POST", offer.Method);
            Assert.Equal($"/v1/offer/vassal/{vassal}/liege/{Me}", offer.Path);
            Assert.Equal("INVITE", (string)JObject.Parse(offer.Body)["offer_type"]);
            var sent = Assert.Single(offers.SentOffers);
            Assert.Equal(vassal, sent.offer.VassalId);
            Assert.Equal("Jon", sent.Metadata.Player.Name);
        }

        [Fact]
        public void My_allegiance_reads_the_liege_chain_and_the_vassals_from_the_pledges()
        {
            Guid liege = Guid.NewGuid(), vassal = Guid.NewGuid();
            string Info(Guid l) => "{\"liege_id\":\"" + l + "\",\"slots\":5}";
            game.Server.Handler = r => (200, "{\"players\":{\"" + Me + "\":" + Info(liege) + ",\"" + liege + "\":" + Info(Guid.Empty) + ",\"" + vassal + "\":" + Info(Me) + "}," +
                "\"metadata\":" + Metadata((Me, "Ned"), (liege, "Robert"), (vassal, "Jon")) + "}");

            // GetMyAllegianceDeferred's refresh, without the seats of power it fetches alongside.
            var promise = game.Get<AllegianceModel>().UpdateAllegianceDeferred(new AllegiancePlayer { PlayerID = Me }, false).Settle();

            Assert.Equal($"/v1/player/{Me}", game.Server.Requests[0].Path);
            var me = promise.Result;
            Assert.Equal(liege, me.LiegeID);
            Assert.Equal(2, me.Tier);
            Assert.Equal("Robert", me.AllegianceLeader.PlayerName);
            Assert.Equal("Jon", Assert.Single(me.Bannermen.Vassals).PlayerName);
        }

        [Fact]
        public void Advanced_teleport_patches_the_home_with_the_item_and_the_spent_item_leaves_the_inventory()
        {
            var teleport = ReservedDataID.AdvancedTeleportItem;
            var inventory = JObject.Parse(game.InventoryAnswer("item", new InventoryItem { id = 3, item_def = teleport, quantity = 1 }));
            inventory["owners"][Me.ToString()]["item"][0]["is_deleted"] = true;
            game.Server.Handler = r => (200, new JObject { ["inventory_response"] = inventory, ["teleport_response"] = new JObject { ["location"] = new JObject { ["x"] = 50, ["y"] = 60 }, ["node_id"] = 2 } }.ToString());
            var cache = game.Get<InventoryCache>();
            cache.UpdateInventory(JObject.Parse(game.InventoryAnswer("item", new InventoryItem { id = 3, item_def = teleport, quantity = 1 })).ToObject<InventoryResponse>());

            var promise = game.Get<ItemServiceClient.ItemService>().AdvancedTeleportDeferred(1, new ItemServiceClient.TeleportPoint { X = 50, Y = 60 }).Settle();
            // AdvancedTeleportConfirmationData.Teleport hands the answer's inventory to the cache.
            cache.UpdateInventory(promise.Result.InventoryResult, InventoryUpdateType.DirectUpdate);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("PATCH", request.Method);
            Assert.Equal($"/v1/player/{Me}/home", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(teleport.ID, (long)body["item_def"]);
            Assert.Equal(50, (int)body["location"]["x"]);
            Assert.Equal(2, promise.Result.TeleportResult.NodeID);
            Assert.False(cache.TryGetItem(3, out _));
        }

        [Fact]
        public void Player_info_banner_saved_as_part_values_reads_back_as_those_parts()
        {
            game.LoadStaticRow<BannerBackgroundTable>("banner_background_stripes", ",\"Value\":2");
            game.LoadStaticRow<BannerSigilTable>("banner_sigil_lion", ",\"Value\":2");
            game.LoadStaticRow<BannerColorTable>("banner_color_gold", ",\"Value\":3");
            game.LoadStaticRows<EquipmentSlotTable>();
            game.Server.Handler = r => (200, "{\"name\":\"Ned\",\"banner\":\"2,2,3,3,3\",\"paperdoll_bag\":[]}");

            var promise = game.Get<GamePlayerInfoServiceClient.GamePlayerInfoService>().GetMyPlayerInfoDeferred().Settle();
            // PlayerModel.UpdateMyPlayerInfoDeferred copies the answer into the player the game shows.
            var me = new global::GameClient.PlayerInfo();
            me.Copy(promise.Result);

            Assert.Equal($"/v1/player/{Me}/info", game.Server.Requests[0].Path);
            Assert.False(me.BannerDescription.InvalidConfiguration);
            Assert.Equal("banner_background_stripes", me.BannerDescription.Background.Name);
            Assert.Equal("banner_sigil_lion", me.BannerDescription.Sigil.Name);
            Assert.Equal("banner_color_gold", me.BannerDescription.ColorSigil.Name);
        }
    }
}
