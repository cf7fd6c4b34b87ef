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
using Xunit;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The city's jobs (build, research, train, heal) as the game runs them against its servers.
    /// </summary>
    public class CityJobTests : IDisposable
    {
        readonly GameHarness game = new GameHarness();

        public void Dispose() => game.Dispose();

        [Fact]
        public void Build_posts_the_building_and_slot_and_the_answer_fills_the_inventory()
        {
            // BuildingUpgradeManager (a scene MonoBehaviour) calls BuildingService.CreateDeferred and hands the
            // answer to InventoryCache.UpdateInventory; the test does the same two steps.
            var barracks = DataID.GetOrCreate("barracks");
            game.Server.Handler = r => (200, game.InventoryAnswer("building_bag_external",
                new InventoryItem { id = 77, item_def = barracks, quantity = 1, slot = 3, level = 1 }));
            var cache = game.Get<InventoryCache>();

            var promise = game.Get<BuildingService>().CreateDeferred(barracks, 3).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            cache.UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/building", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal((long)barracks, (long)body["building_def"]);
            Assert.Equal(3, (int)body["slot"]);
            Assert.False((bool?)body["is_instant"] ?? false); // the game drops default values from the body
            Assert.True(cache.TryGetItem(77, out var built));
            Assert.Equal(3, built.slot);
        }
        [Fact]
        public void Research_posts_the_tech_and_rank_and_the_answer_fills_the_inventory()
        {
            // ResearchDetailPanelView (a scene view) calls ResearchService.ResearchDeferred; the answer goes to the
            // inventory cache, which ResearchModel reads.
            var tech = DataID.GetOrCreate("tech_masonry");
            game.Server.Handler = r => (200, game.InventoryAnswer("tech_bag",
                new InventoryItem { id = 12, item_def = tech, quantity = 1, level = 2 }));
            var cache = game.Get<InventoryCache>();

            var promise = game.Get<ResearchService>().ResearchDeferred(tech.ID, 2).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            cache.UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/tech", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(tech.ID, (long)body["tech_def"]);
            Assert.Equal(2, (int)body["rank"]);
            Assert.True(cache.TryGetItem(12, out var researched));
            Assert.Equal(2, researched.level);
        }

        [Fact]
        public void Train_troops_posts_a_training_set_on_the_building_and_the_answer_fills_the_inventory()
        {
            // TroopTrainingManager (a scene MonoBehaviour) calls TroopService.TrainTroopsDeferred.
            var spearmen = DataID.GetOrCreate("troop_spearmen");
            game.Server.Handler = r => (200, game.InventoryAnswer("building_bag_external",
                new InventoryItem { id = 77, item_def = DataID.GetOrCreate("barracks"), quantity = 1, producing_id = 501 }));
            var cache = game.Get<InventoryCache>();

            var promise = game.Get<TroopService>().TrainTroopsDeferred(77, spearmen, 25).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            cache.UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/building/77/trainingSet", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(spearmen.ID, (long)body["troop_def"]);
            Assert.Equal(25, (int)body["troop_amount"]);
            Assert.True(cache.TryGetItem(77, out var barracks));
            Assert.Equal(501, barracks.producing_id);
        }

        [Fact]
        public void Heal_posts_the_wounded_troops_by_id_and_reads_the_healing_set()
        {
            // TroopHealManager (a scene MonoBehaviour) calls HealingService.HealDeferred.
            var spearmen = DataID.GetOrCreate("troop_spearmen");
            var tx = Guid.NewGuid();
            game.Server.Handler = r => (200, "{\"healing_tx\":\"" + tx + "\",\"finish_time\":\"2030-01-02T03:04:05Z\"}");

            var promise = game.Get<HealingService>().HealDeferred(new Dictionary<DataID, int> { { spearmen, 40 } }).Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/healingSet", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(40, (int)body["troops"][spearmen.ID.ToString()]);
            Assert.Equal(tx, promise.Result.HealingTransactionID);
            Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), promise.Result.FinishTime.ToUniversalTime());
        }
    }
}
