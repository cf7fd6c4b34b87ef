using System;
using System.Collections.Generic;
using System.Linq;
using DailyRewardServiceClient;
using GameShared;
using Game.Tests.ServiceClients;
using InGameStoreServiceClient;
using MarchServiceClient;
using QuestServiceClient;
using Newtonsoft.Json.Linq;
using Turbine.DependencyInjection;
using Xunit;
using ChatFeed = global::GameClient.ChatFeed;
using ChatModel = global::GameClient.ChatModel;
using GameItemBox = global::GameClient.ItemBox;
using UseItemArgs = global::GameClient.UseItemArgs;
using AllegianceModel = global::GameClient.Allegiance.AllegianceModel;
using OfferModel = global::GameClient.Allegiance.OfferModel;
using AllegiancePlayer = global::GameClient.Allegiance.AllegiancePlayer;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The player's other jobs (items, rewards, marches, chat, allegiance, store) as the game runs them against its
    /// servers.
    /// </summary>
    public class PlayerJobTests : IDisposable
    {
        readonly GameHarness game = new GameHarness(services =>
        {
            // As RoninGame.ConfigureServices registers them.
            services.AddSingleton<ChatFeed>();
            services.AddSingleton<ChatModel>();
            services.AddSingleton<AllegianceModel>();
            services.AddSingleton<OfferModel>();
            global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
        });

        public void Dispose() => game.Dispose();

        [Fact]
        public void Use_item_box_patches_the_item_down_and_the_answer_updates_the_inventory()
        {
            var box = DataID.GetOrCreate("item_box_small");
            game.Server.Handler = r => (200, game.InventoryAnswer("item_bag",
                new InventoryItem { id = 5, item_def = box, quantity = 2 }));
            var cache = game.Get<InventoryCache>();

            // The item type as AddItemTypes registers it.
            var promise = game.Get<GameItemBox>().UseItemDeferred(new UseItemArgs { Item = box, ItemID = 5, Quantity = 1 }).Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("PATCH", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/item/5", request.Path);
            Assert.Equal(-1, (long)JObject.Parse(request.Body)["item_amount"]);
            Assert.True(cache.TryGetItem(5, out var left));
            Assert.Equal(2, left.quantity);
        }

        [Fact]
        public void Claim_daily_reward_posts_the_day_and_reads_the_rewards_and_cooldown()
        {
            // DailyRewardModel.ClaimConsecutiveCommand sends this request, but shows the rewards through the
            // scene's notification queue before it advances, so the test drives the service it calls.
            game.EnableRipcords("ripcord_DailyRewards_Consecutive");
            var food = DataID.GetOrCreate("currency_food");
            game.Server.Handler = r => (200, "{\"claim_cooldown\":\"2030-01-01T00:00:00Z\",\"rewards\":{\"items\":[{\"def\":" +
                food.ID + ",\"quantity\":500}],\"xp\":[]}}");

            var promise = game.Get<DailyRewardsService>().ClaimConsecutiveRewardsDeferred(3).Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/consecutive", request.Path);
            Assert.Equal(3, (int)JObject.Parse(request.Body)["pos"]);
            Assert.Equal(new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), promise.Result.ClaimCooldown.ToUniversalTime());
            var reward = Assert.Single(promise.Result.Rewards.Items);
            Assert.Equal(food.ID, reward.Def);
            Assert.Equal(500, reward.Quantity);
        }

        [Fact]
        public void Claim_quest_posts_the_claim_and_keeps_only_the_follow_up_quests_the_game_knows()
        {
            // QuestModel.ClaimQuestDeferred shows its reward panel through the scene's notification queue, so the
            // test drives the service it calls, which filters the answer against the quest table.
            var claimed = DataID.GetOrCreate("quest_build_farm");
            var known = DataID.GetOrCreate("quest_upgrade_farm");
            var unknown = DataID.GetOrCreate("quest_from_a_newer_server");
            game.LoadStaticRows<QuestTable>(claimed.Name, known.Name);
            game.Server.Handler = r => (200, "{\"quests\":[{\"def\":" + known.ID + ",\"goal\":2},{\"def\":" + unknown.ID + ",\"goal\":1}]," +
                "\"rewards\":{\"items\":[{\"def\":" + DataID.GetOrCreate("currency_wood").ID + ",\"quantity\":300}],\"xp\":[]}}");

            var promise = game.Get<QuestService>().ClaimQuestDeferred(claimed).Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/quests/{game.Account.Token.PlayerId}/claim/{claimed.ID}", request.Path);
            var next = Assert.Single(promise.Result.Quests);
            Assert.Equal(known.ID, next.QuestDID.ID);
            Assert.Equal(300, Assert.Single(promise.Result.Rewards.Items).Quantity);
        }

        [Fact]
        public void Store_purchase_sends_the_expected_gold_and_the_answer_updates_the_inventory()
        {
            // PurchaseUtils.PurchaseItemDeferred (behind StoreService) needs the item tables and dialogs; the
            // test makes its two server-side steps: the purchase request, then the inventory update.
            var catalog = DataID.GetOrCreate("catalog_speedup_5m");
            var gold = DataID.GetOrCreate("currency_gold");
            game.Server.Handler = r => (200, game.InventoryAnswer("item_bag",
                new InventoryItem { id = 31, item_def = DataID.GetOrCreate("speedup_5m"), quantity = 4 }));
            var cache = game.Get<InventoryCache>();

            var promise = game.Get<InGameStoreService>().RequestPurchaseDeferred(catalog, 4, new Dictionary<DataID, long> { { gold, 200 } }, false).Settle();
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            cache.UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/item", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(catalog.ID, (long)body["catalog_def"]);
            Assert.Equal(4, (long)body["item_amount"]);
            Assert.Equal(200, (long)body["paid"][gold.ID.ToString()]);
            Assert.True(cache.TryGetItem(31, out var bought));
            Assert.Equal(4, bought.quantity);
        }

        ReceivedRequest WaitForRequest()
        {
            Assert.True(SpinWait(() => game.Server.Requests.Count > 0), "no request reached the listener");
            return game.Server.Requests[0];
        }

        static bool SpinWait(Func<bool> condition) => System.Threading.SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// The real-money store: offers come from the server, the device store (Unity IAP) takes the purchase.
    /// </summary>
    public class RealMoneyStoreTests : IDisposable
    {
        readonly GameHarness game = new GameHarness(services =>
        {
            // As RoninGame.ConfigureServices registers them; ActivitiesModel starts a coroutine when built.
            services.AddUnityEnvironment();
            services.AddSingleton<global::Turbine.Threading.Tasks.IUnityTaskScheduler>(new NoFrameUnityTaskScheduler());
            services.AddSingleton<DateTimeService>();
            services.AddSingleton<global::GameClient.ActivitiesModel>();
            services.AddSingleton<global::GameClient.MtxOfferModel>();
            services.AddSingleton<global::GameClient.IapService>();
            global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
        });

        public void Dispose() => game.Dispose();

        [Fact]
        public void Activities_model_disposes_at_shutdown()
        {
            // Its OnDisposed clears its properties, which a disposed object refuses.
            var activities = game.Get<global::GameClient.ActivitiesModel>();
            activities.Dispose();
            Assert.True(activities.IsDisposed);
        }

        [Fact]
        public void Real_money_offer_from_the_server_reaches_the_device_store_but_its_purchase_stays_unpaid()
        {
            game.Server.Handler = r => (200, "{\"available_offers\":[{\"product_id\":\"gold_pack_small\",\"price_tier\":\"tier1\"}]}");
            var iap = game.Get<global::GameClient.IapService>();
            iap.Initialize();
            global::GameClient.DeviceIapFlowFinishedEventArgs finished = null;
            iap.DeviceIapFlowFinished += (s, e) => finished = e;

            var offers = game.Get<OfferServiceClient.OfferService>().GetOffersDeferred(iap.StorePlatform).Settle();
            Assert.True(offers.IsSucceeded, offers.Exception?.ToString());
            // The device store answers on the next frame.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { UnityEngine.UnityPlayerLoop.RunFrame(); return iap.IsInitialized; }, TimeSpan.FromSeconds(10)));
            Assert.Contains(iap.AllKnownProducts, p => p.definition.id == "gold_pack_small");

            Assert.True(iap.BuyProductID("gold_pack_small", Guid.NewGuid()));
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { UnityEngine.UnityPlayerLoop.RunFrame(); return !iap.IsPurchasingOrClaiming; }, TimeSpan.FromSeconds(10)));

            Assert.False(finished.PurchaseSucceeded);
            Assert.Equal("gold_pack_small", finished.ProductBeingPurchased.definition.id);
            // Nobody paid: no receipt was sent to the server to claim, only the offer list was read.
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("GET", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}", request.Path);
        }
    }
}
