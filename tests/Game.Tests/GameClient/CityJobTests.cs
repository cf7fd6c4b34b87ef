using System;
using System.Linq;
using System.Collections.Generic;
using BuildingServiceClient;
using HealingServiceClient;
using ResearchServiceClient;
using TroopServiceClient;
using GameShared;
using Game.Tests.ServiceClients;
using Newtonsoft.Json.Linq;
using Turbine.DependencyInjection;
using Xunit;
using BuildingModel = global::GameClient.BuildingModel;
using CurrencyModel = global::GameClient.CurrencyModel;
using BuildingSelectionService = global::GameClient.BuildingSelectionService;
using HealingModel = global::GameClient.HealingModel;
using ResearchModel = global::GameClient.ResearchModel;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The city's jobs (build, research, train, heal) as the game runs them against its servers, answered as the
    /// server answers them (the changed items in the bags the game reads), checked in the models the game reads.
    /// </summary>
    public class CityJobTests : IDisposable
    {
        readonly GameHarness game = new GameHarness(services =>
        {
            // As RoninGame.ConfigureServices registers them.
            services.AddSingleton<DateTimeService>();
            services.AddSingleton<global::GameClient.RoninFeedService>();
            services.AddSingleton<CurrencyModel>();
            services.AddSingleton<BuildingSelectionService>();
            services.AddSingleton<BuildingModel>();
            services.AddSingleton<ResearchModel>();
            services.AddSingleton<HealingModel>();
            services.AddSingleton<TroopLookupService>();
            global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
        });

        static readonly DataID Barracks = DataID.GetOrCreate("bldg_Barracks");
        static readonly DataID Spearmen = DataID.GetOrCreate("troop_Spearmen");
        static readonly DateTime Now = DateTime.UtcNow;

        public CityJobTests()
        {
            game.Get<DateTimeService>(); // the game's clock (DateTimeService.Current)
            game.LoadStaticTable<BuildingTable>(("bldg_Barracks", new
            {
                PlatformType = ReservedDataID.BuildingBagExternal, IsUpgradeable = true,
                UpgradeCosts = new object[0], BuildingActions = new object[0], BuildingRequirements = new object[0],
            }));
            game.LoadStaticTable<GameConstantTable>(("FinishFreeSeconds", new { Value = 60 }), ("MaxBuildingLevel", new { Value = 10 }),
                ("TimeToGoldC1", new { Value = 1 }), ("TimeToGoldC2", new { Value = 1 }));
            game.LoadStaticTable<TroopTable>(("troop_Spearmen", new { CombatClass = "Infantry", TrainingCosts = new object[0], HealingCosts = new object[0] }));
            game.LoadStaticTable<TrapTable>();
        }

        public void Dispose() => game.Dispose();

        /// <summary>The server's inventory answer: each item in its bag.</summary>
        string Answer(params (string Bag, InventoryItem Item)[] items)
        {
            var bags = new JObject();
            foreach (var (bag, item) in items)
            {
                ((JArray)(bags[bag] ?? (bags[bag] = new JArray()))).Add(JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(item)));
            }
            return new JObject { ["owners"] = new JObject { [game.Account.Token.PlayerId.ToString()] = bags } }.ToString();
        }

        static InProgress Timer(int seconds) => new InProgress { start_time = Now, finish_time = Now.AddSeconds(seconds) };

        [Fact]
        public void Build_posts_the_building_and_slot_and_the_building_model_shows_it_under_construction()
        {
            // BuildingUpgradeManager (a scene MonoBehaviour) calls BuildingService.CreateDeferred and hands the
            // answer to InventoryCache.UpdateInventory; the test does the same two steps.
            game.Server.Handler = r => (200, Answer(
                ("buildingExternal", new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, in_progress = Timer(300) }),
                ("builder", new InventoryItem { id = 1, item_def = ReservedDataID.BuilderPermanent, quantity = 1, producing_id = 77 })));
            var buildings = game.Get<BuildingModel>();
            buildings.Initialize();

            var promise = game.Get<BuildingService>().CreateDeferred(Barracks, 3).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            game.Get<InventoryCache>().UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/building", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal((long)Barracks, (long)body["building_def"]);
            Assert.Equal(3, (int)body["slot"]);
            Assert.False((bool?)body["is_instant"] ?? false); // the game drops default values from the body
            var placed = buildings.GetOrCreateBuildingEntryFromSlot(3);
            Assert.Equal(Barracks, placed.BuildingDID);
            Assert.Equal(77, placed.IID);
            Assert.True(placed.IsUpgrading);
        }

        [Fact]
        public void Research_posts_the_tech_and_rank_and_the_research_model_shows_it_researching()
        {
            // ResearchDetailPanelView (a scene view) calls ResearchService.ResearchDeferred; the answer goes to the
            // inventory cache, which ResearchModel reads.
            var tech = DataID.GetOrCreate("tech_Masonry");
            game.LoadStaticTable<TechCategoryTable>(("techCategory_Economy", null));
            game.LoadStaticTable<TechTable>(("tech_Masonry", new { Category = DataID.GetOrCreate("techCategory_Economy"), MaxRanks = 3 }));
            game.Server.Handler = r => (200, Answer(("research", new InventoryItem { id = 12, item_def = tech, quantity = 1, level = 1, in_progress = Timer(60) })));
            game.Get<InventoryCache>().UpdateInventory(Newtonsoft.Json.JsonConvert.DeserializeObject<InventoryResponse>(
                Answer(("research", new InventoryItem { id = 12, item_def = tech, quantity = 1, level = 1 }))));
            var research = game.Get<ResearchModel>();

            var promise = game.Get<ResearchService>().ResearchDeferred(tech.ID, 2).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            game.Get<InventoryCache>().UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/tech", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(tech.ID, (long)body["tech_def"]);
            Assert.Equal(2, (int)body["rank"]);
            Assert.True(research.IsResearching);
            Assert.Equal(tech, Assert.Single(research.ResearchInProgress).DataID);
        }

        [Fact]
        public void Train_troops_posts_a_training_set_on_the_building_and_the_building_shows_it_training()
        {
            // TroopTrainingManager (a scene MonoBehaviour) calls TroopService.TrainTroopsDeferred; the barracks'
            // entry reads the set from the bag named after its definition.
            var barracks = new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, level = 1 };
            var buildings = game.Get<BuildingModel>();
            buildings.Initialize();
            var cache = game.Get<InventoryCache>();
            cache.UpdateInventory(Newtonsoft.Json.JsonConvert.DeserializeObject<InventoryResponse>(Answer(("buildingExternal", barracks))));
            game.Server.Handler = r => (200, Answer(
                (Barracks.ID + "_training", new InventoryItem { id = 501, item_def = Spearmen, quantity = 25, in_progress = Timer(25) }),
                ("buildingExternal", new InventoryItem(barracks) { producing_id = 501 })));

            var promise = game.Get<TroopService>().TrainTroopsDeferred(77, Spearmen, 25).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            cache.UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/building/77/trainingSet", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(Spearmen.ID, (long)body["troop_def"]);
            Assert.Equal(25, (int)body["troop_amount"]);
            var training = buildings.GetOrCreateBuildingEntryFromSlot(3).TrainingModel;
            Assert.Equal(Spearmen, training.UnitTraining.DID);
            Assert.Equal(25, training.NumberTraining);
            Assert.False(training.CanCollect);
        }

        [Fact]
        public void Heal_posts_the_wounded_troops_by_id_and_the_healing_model_shows_them_healing()
        {
            // TroopHealManager (a scene MonoBehaviour) calls HealingService.HealDeferred and hands the answer to
            // HealingModel.UpdateFromCache.
            var tx = Guid.NewGuid();
            var answer = JObject.Parse(Answer(
                ("wounded", new InventoryItem { id = 8, item_def = Spearmen, is_deleted = true }),
                ("healing", new InventoryItem { id = 9, item_def = Spearmen, quantity = 40, in_progress = Timer(4) })));
            game.Server.Handler = r => (200, new JObject
            {
                ["inventory_response"] = answer, ["start_time"] = Now, ["finish_time"] = Now.AddSeconds(4), ["healing_tx"] = tx,
            }.ToString());
            var healing = game.Get<HealingModel>();

            var promise = game.Get<HealingService>().HealDeferred(new Dictionary<DataID, int> { { Spearmen, 40 } }).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            healing.UpdateFromCache(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/healingSet", request.Path);
            Assert.Equal(40, (int)JObject.Parse(request.Body)["troops"][Spearmen.ID.ToString()]);
            Assert.True(healing.IsHealing);
            Assert.Equal(tx, healing.HealingTransactionID);
            Assert.Equal(40, healing.HealingTroops[Spearmen]);
        }
    }
}
