/*
 * Drives game client models and services against the harness's local listener. Each test class
 * builds a GameHarness with the extra registrations its models need, and each test sets
 * Server.Handler to answer requests, calls a model or service, settles its promise synchronously,
 * then checks the recorded requests (method, path, JSON body) and the state the models show.
 * Inventory answers are built in the wire shape and either fed directly into InventoryCache or
 * served by the handler, so ItemModel and CurrencyModel read the same cache. UI commands are
 * driven through components on scene objects, and where their work finishes asynchronously the
 * tests spin-wait up to ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
using CurrencyModel = global::GameClient.CurrencyModel;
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
        /// <summary>
        /// A field initializer, so the harness exists before the constructor runs, and xUnit's new
        /// instance per test gives each test its own harness and listener.
        /// </summary>
        readonly GameHarness game = new GameHarness(services =>
        {
            // As RoninGame.ConfigureServices registers them.
            services.AddSingleton<ChatFeed>();
            services.AddSingleton<ChatModel>();
            services.AddSingleton<AllegianceModel>();
            services.AddSingleton<OfferModel>();
            services.AddSingleton<DateTimeService>();
            services.AddSingleton<global::GameClient.RoninFeedService>();
            services.AddSingleton<global::GameClient.PropertyModel>();
            services.AddSingleton<CurrencyModel>();
            services.AddSingleton<ItemModel>();
            services.AddSingleton<global::GameClient.BuildingSelectionService>();
            services.AddSingleton<global::GameClient.BuildingModel>();
            services.AddSingleton<global::GameClient.QuestModel>();
            services.AddSingleton<DailyRewardModel>();
            services.AddSingleton<global::GameClient.PlayerModel>();
            services.AddSingleton<global::Turbine.Mgp.SupportTickets.SupportTicketService>();
            services.AddSingleton<FeedbackPriorityQueue>();
            global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
        });

        static readonly DataID Food = DataID.GetOrCreate("curr_food"), Gold = DataID.GetOrCreate("curr_gold");

        public PlayerJobTests()
        {
            // Resolving the singleton is enough to create it; the instance itself is not kept.
            game.Get<DateTimeService>(); // the game's clock (DateTimeService.Current)
            // Rows that the inventory answers below refer to: three currencies defaulting to the
            // wallet bag, and the box and speedup in the item bag with the item types their uses
            // dispatch on.
            game.LoadStaticTable<ItemTable>(("curr_food", new { DefaultBag = ReservedDataID.WalletBag }),
                ("curr_gold", new { DefaultBag = ReservedDataID.WalletBag }), ("curr_wood", new { DefaultBag = ReservedDataID.WalletBag }),
                ("item_Box_Food", new { ItemType = "ItemBox", DefaultBag = ReservedDataID.ItemBag }),
                ("item_Speedup_5m", new { ItemType = "Speedup", DefaultBag = ReservedDataID.ItemBag }));
            // An empty table, loaded so code reading the currency-property map finds a table
            // rather than none.
            game.LoadStaticTable<CurrencyPropertyMapTable>();
        }

        public void Dispose()
        {
            // DestroyImmediate removes the objects at once, because no frame runs after the test
            // to carry out a deferred Destroy.
            foreach (var sceneObject in sceneObjects) UnityEngine.Object.DestroyImmediate(sceneObject);
            game.Dispose();
        }

        readonly List<UnityEngine.GameObject> sceneObjects = new List<UnityEngine.GameObject>();

        /// <summary>A scene object the test makes (destroyed with the test).</summary>
        UnityEngine.GameObject SceneObject(string name)
        {
            var sceneObject = new UnityEngine.GameObject(name);
            sceneObjects.Add(sceneObject);
            return sceneObject;
        }

        /// <summary>The server's inventory answer: each item in its bag.</summary>
        string Answer(params (string Bag, InventoryItem Item)[] items)
        {
            // Groups items by bag: the first item of a bag creates its array and later ones append
            // to it, so ("item", a), ("wallet", b) gives {"owners":{"<player
            // id>":{"item":[a],"wallet":[b]}}}.
            var bags = new JObject();
            foreach (var (bag, item) in items)
            {
                ((JArray)(bags[bag] ?? (bags[bag] = new JArray()))).Add(JObject.FromObject(item));
            }
            // With no items the player's bag object is empty, which the rename test uses as its
            // PUT answer.
            return new JObject { ["owners"] = new JObject { [game.Account.Token.PlayerId.ToString()] = bags } }.ToString();
        }

        /// <summary>
        /// Feeds the answer straight into the cache with no request, so the listener's log holds
        /// only requests made by the call under test.
        /// </summary>
        void Have(params (string Bag, InventoryItem Item)[] items) =>
            game.Get<InventoryCache>().UpdateInventory(Newtonsoft.Json.JsonConvert.DeserializeObject<InventoryResponse>(Answer(items)));

        [Fact]
        public void Use_item_box_patches_the_item_down_and_the_item_and_currency_models_show_the_result()
        {
            var box = DataID.GetOrCreate("item_Box_Food");
            var items = game.Get<ItemModel>();
            // Initialized before the cache receives the inventory, so the model is in place when
            // the update arrives.
            items.Initialize();
            // Starting state: two boxes in item entry 5 and 100 food in wallet entry 2.
            Have(("item", new InventoryItem { id = 5, item_def = box, quantity = 2 }), ("wallet", new InventoryItem { id = 2, item_def = Food, quantity = 100 }));
            // The server's state after the use: one box left and food at 1100, so the asserts show
            // the models take the server's numbers rather than computing their own.
            game.Server.Handler = r => (200, Answer(("item", new InventoryItem { id = 5, item_def = box, quantity = 1 }),
                ("wallet", new InventoryItem { id = 2, item_def = Food, quantity = 1100 })));

            // The item type as AddItemTypes registers it.
            var promise = game.Get<GameItemBox>().UseItemDeferred(new UseItemArgs { Item = box, ItemID = 5, Quantity = 1 }).Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            // Exactly one PATCH is expected; using one box sends a relative change of -1 to entry
            // 5's path.
            var request = Assert.Single(game.Server.Requests, r => r.Method == "PATCH");
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/item/5", request.Path);
            Assert.Equal(-1, (long)JObject.Parse(request.Body)["item_amount"]);
            // Two boxes minus the one used leaves 1, as the served answer says.
            Assert.True(items.TryGetItemEntry(box, out var left));
            Assert.Equal(1, left.Quantity);
            Assert.Equal(1100, game.Get<CurrencyModel>().GetQuantity(Food.ID));
        }

        [Fact]
        public void Daily_reward_model_reads_the_day_from_the_server_and_its_claim_posts_that_day()
        {
            // DailyRewardModel.ClaimConsecutiveCommand shows the rewards through the scene's notification queue
            // before it advances, so the test drives the service it calls for the claim.
            game.EnableRipcords("ripcord_DailyRewards_Consecutive");
            game.LoadStaticTable<BuildingTable>(("bldg_Brothel", new { PlatformType = ReservedDataID.BuildingBagFixed }));
            // One listing of 500 food and no xp; the GET answer offers it for two days, and the
            // claim answer returns it once.
            var listing = new JObject { ["items"] = new JArray(new JObject { ["def"] = Food.ID, ["quantity"] = 500 }), ["xp"] = new JArray() };
            // GET answers the reward state: the cooldown ended an hour ago and the expiry is a day
            // ahead, so position 2 is claimable now; any other method gets the claim's answer with
            // a later cooldown.
            game.Server.Handler = r => (200, r.Method == "GET"
                ? new JObject { ["claim_cooldown"] = DateTime.UtcNow.AddHours(-1), ["claim_expiry"] = DateTime.UtcNow.AddDays(1),
                    ["claimable"] = true, ["pos"] = 2, ["rewards"] = new JArray(listing, listing.DeepClone()) }.ToString()
                : new JObject { ["claim_cooldown"] = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), ["rewards"] = listing }.ToString());
            var model = game.Get<DailyRewardModel>();

            // This GET is request 0, so the claim below is request 1.
            Assert.True(model.UpdateRewardsDeferred().Settle().IsSucceeded);
            // Claims the day the model read, so the posted pos comes from the server's state
            // rather than the test.
            var promise = game.Get<DailyRewardsService>().ClaimConsecutiveRewardsDeferred(model.CurrentConsecutiveDayToClaim).Settle();

            Assert.True(model.IsConsecutiveClaimable);
            Assert.Equal(2, model.CurrentConsecutiveDayToClaim);
            Assert.Equal(Food, model.NextClaimableConsecutiveReward.FirstRewardID);
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = game.Server.Requests[1];
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/consecutive", request.Path);
            Assert.Equal(2, (int)JObject.Parse(request.Body)["pos"]);
            // Compared in UTC because the parsed value may come back in local time.
            Assert.Equal(new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), promise.Result.ClaimCooldown.ToUniversalTime());
            Assert.Equal(500, Assert.Single(promise.Result.Rewards.Items).Quantity);
        }

        [Fact]
        public void Quest_model_shows_the_server_quests_and_a_claim_keeps_only_the_follow_up_quests_the_game_knows()
        {
            // QuestModel.ClaimQuestDeferred shows its reward panel through the scene's notification queue, so the
            // test drives the service it calls, which filters the answer against the quest table.
            var claimed = DataID.GetOrCreate("quest_build_farm");
            var known = DataID.GetOrCreate("quest_upgrade_farm");
            var unknown = DataID.GetOrCreate("quest_from_a_newer_server");
            var category = new { Category = DataID.GetOrCreate("questCategory_Build"), StatName = "farm_level" };
            // The claimed quest and the known follow-up get rows sharing one build category; the
            // unknown id gets none, which is what the claim's filtering turns on.
            game.LoadStaticTable<QuestTable>((claimed.Name, category), (known.Name, category));
            // A null Fields object gives a row holding only its DID.
            game.LoadStaticTable<QuestCategoryTable>(("questCategory_Build", null));
            game.LoadStaticTable<BuildingTable>();
            // GET lists the claimed quest with current equal to its goal of 1, so it is complete;
            // the claim's answer offers the known and the unknown follow-ups plus 300 wood.
            game.Server.Handler = r => (200, r.Method == "GET"
                ? "{\"version\":0,\"quests\":[{\"def\":" + claimed.ID + ",\"current\":1,\"goal\":1}]}"
                : "{\"quests\":[{\"def\":" + known.ID + ",\"goal\":2},{\"def\":" + unknown.ID + ",\"goal\":1}]," +
                  "\"rewards\":{\"items\":[{\"def\":" + DataID.GetOrCreate("curr_wood").ID + ",\"quantity\":300}],\"xp\":[]}}");
            var quests = game.Get<global::GameClient.QuestModel>();

            Assert.True(quests.GetQuestsDeferred().Settle().IsSucceeded);
            var promise = game.Get<QuestService>().ClaimQuestDeferred(claimed).Settle();

            // Claimable because its progress of 1 has reached its goal of 1.
            Assert.True(quests.CurrentRecommendedQuest.IsClaimable);
            Assert.Equal(claimed, quests.CurrentRecommendedQuest.QuestDID);
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = game.Server.Requests[1];
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/quests/{game.Account.Token.PlayerId}/claim/{claimed.ID}", request.Path);
            // Of the two follow-ups only the one with a quest row survives.
            var next = Assert.Single(promise.Result.Quests);
            Assert.Equal(known.ID, next.QuestDID.ID);
            Assert.Equal(300, Assert.Single(promise.Result.Rewards.Items).Quantity);
        }

        [Fact]
        public void Store_purchase_sends_the_expected_gold_and_the_item_and_currency_models_show_the_result()
        {
            // The store's buy button calls PurchaseUtils.PurchaseItemDeferred.
            var speedup = DataID.GetOrCreate("item_Speedup_5m");
            // One catalog entry pricing the speedup at 50 gold each.
            game.LoadStaticTable<StoreItemTable>(("catalog_speedup_5m", new { GoldCost = 50, Item = speedup }));
            var items = game.Get<ItemModel>();
            items.Initialize();
            // 1000 gold to start; buying 4 at 50 costs 200, and the served answer leaves 800.
            Have(("wallet", new InventoryItem { id = 2, item_def = Gold, quantity = 1000 }));
            game.Server.Handler = r => (200, Answer(("item", new InventoryItem { id = 31, item_def = speedup, quantity = 4 }),
                ("wallet", new InventoryItem { id = 2, item_def = Gold, quantity = 800 })));

            // The promise's outcome is not asserted; the posted request and the models' state show
            // the result.
            PurchaseUtils.PurchaseItemDeferred(StaticDataProvider.Get<StoreItemTable>().Get(DataID.GetOrCreate("catalog_speedup_5m")), 4).Settle();

            var request = Assert.Single(game.Server.Requests, r => r.Method == "POST");
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/item", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(DataID.GetOrCreate("catalog_speedup_5m").ID, (long)body["catalog_def"]);
            Assert.Equal(4, (long)body["item_amount"]);
            // paid is keyed by the currency id as a string, holding 4 x 50 = 200 gold.
            Assert.Equal(200, (long)body["paid"][Gold.ID.ToString()]);
            Assert.True(items.TryGetItemEntry(speedup, out var bought));
            Assert.Equal(4, bought.Quantity);
            Assert.Equal(800, game.Get<CurrencyModel>().GetQuantity(Gold.ID));
        }

        [Fact]
        public void Profile_rename_command_puts_the_typed_name_spending_a_token_and_an_empty_name_cannot_execute()
        {
            Guid me = game.Account.Token.PlayerId;
            // One rename token for the signed-in player; the request below is checked to spend it.
            game.Get<global::GameClient.PlayerModel>().MyPlayer = new global::GameClient.PlayerInfo { PlayerId = me, rename_tokens = 1 };
            // PUT gets an empty inventory answer; any other request gets an empty object.
            game.Server.Handler = r => (200, r.Method == "PUT" ? Answer() : "{}");
            // The profile panel as its prefab holds it: the manager and its pending-rename label.
            var panel = SceneObject("EditProfile");
            // Inactive until the private label field is set, so the manager starts with the label
            // in place.
            panel.SetActive(false);
            var profile = panel.AddComponent<EditProfileManager>();
            typeof(EditProfileManager).GetField("pendingRenameLabel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(profile, SceneObject("PendingRename"));
            panel.SetActive(true);

            // An empty name keeps the command from running, and typing one enables it.
            profile.RenameText = string.Empty;
            Assert.False(profile.RenameCommand.CanExecute(null));
            profile.RenameText = "Aldric";
            Assert.True(profile.RenameCommand.CanExecute(null));
            profile.RenameCommand.Execute(null);

            // Execute sends the PUT asynchronously, so the test waits up to ten seconds for it to
            // arrive.
            Assert.True(SpinWait(() => game.Server.Requests.Any(r => r.Method == "PUT")), "no rename reached the server");
            var request = game.Server.Requests.First(r => r.Method == "PUT");
            Assert.Equal($"/v1/player/{me}/name", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal("Aldric", (string)body["name"]);
            Assert.True((bool)body["use_token"]);
            // The rename stays pending until the server's accepted event arrives on the player's feed.
            Assert.False(profile.RenameCommand.CanExecute(null));
        }

        /// <summary>The UI scene's panel queue, recording what the game queues on it.</summary>
        class RecordingPanelViewQueue : global::GameClient.PanelViewQueue
        {
            public readonly List<global::GameClient.PanelOptions> Queued = new List<global::GameClient.PanelOptions>();

            /// <summary>
            /// Records the options instead of showing a panel, so the test can inspect what would
            /// have been displayed.
            /// </summary>
            public override void EnqueuePanel(global::GameClient.PanelOptions panelOptions) => Queued.Add(panelOptions);
        }

        [Fact]
        public void Support_ticket_submit_files_the_ticket_and_confirms_its_reference_and_an_empty_email_cannot_execute()
        {
            game.Get<global::GameClient.PlayerModel>();
            // The schema path answers one issue type, the ticket path a created ticket with its
            // reference code, and any other path a player name.
            game.Server.Handler = r => (200, r.Path == "/v1/ticket/schema"
                ? "{\"en\":{\"question_type\":{\"name\":\"question_type\",\"options\":{\"Feedback\":\"Feedback\"}}}}"
                : r.Path == "/v1/ticket" ? "{\"reference_code\":\"T000001\",\"created\":\"2030-01-01T00:00:00Z\"}" : "{\"name\":\"Ned\"}");
            // The UI scene's panel stack and queues, then the support panel (an internal class of the game).
            SceneObject("PanelViewStack").AddComponent<global::GameClient.PanelViewStack>();
            SceneObject("NotificationQueue").AddComponent<global::GameClient.NotificationQueue>();
            var queue = SceneObject("PanelViewQueue").AddComponent<RecordingPanelViewQueue>();
            // The panel type is looked up by name in the game's assembly; passing true makes
            // GetType throw if it is missing.
            var support = SceneObject("SupportPanel").AddComponent(typeof(global::GameClient.PanelViewService).Assembly.GetType("SupportServicePanel", true));
            // A local helper that sets a string property by reflection, since the panel's type is
            // known only at run time.
            void Set(string property, string value) => support.GetType().GetProperty(property).SetValue(support, value);
            var submit = (global::Turbine.ComponentModel.ICommand)support.GetType().GetProperty("SubmitCommand").GetValue(support);
            Set("DescriptionText", "The ravens stopped coming.");

            // With the description already set, an empty email alone blocks submit.
            Set("EmailText", string.Empty);
            Assert.False(submit.CanExecute(null));
            Set("EmailText", "ned@winterfell.example");
            // Submit waits for the issue types the panel fetched when it opened.
            Assert.True(SpinWait(() => submit.CanExecute(null)));
            submit.Execute(null);

            // Waits for the ConfirmDialog the panel queues once the ticket POST has been answered.
            Assert.True(SpinWait(() => queue.Queued.Any(o => o.panelType == global::GameClient.PanelType.ConfirmDialog)), "no confirmation was queued");
            var ticket = JObject.Parse(game.Server.Requests.Single(r => r.Method == "POST").Body);
            Assert.Equal("ned@winterfell.example", (string)ticket["email"]);
            // Single throws on no confirmation or on several.
            var confirmation = queue.Queued.Single(o => o.panelType == global::GameClient.PanelType.ConfirmDialog);
            // The queue initializes the dialog's model with its argument when it shows it.
            ((IInitializable)confirmation.DataContext).Initialize(confirmation.ModelInitArg, confirmation.panelType);
            // The dialog's body text ends with the reference code the server returned.
            Assert.EndsWith("T000001", (string)confirmation.DataContext.GetType().GetProperty("BodyText").GetValue(confirmation.DataContext));
        }

        [Fact]
        public void Support_ticket_email_whose_domain_has_an_empty_label_cannot_submit_and_does_not_throw()
        {
            // The submit button asks CanExecute whenever the email changes; the domain's empty label fails IdnMapping.
            game.Get<global::GameClient.PlayerModel>();
            // A panel with no scene queues around it; only CanExecute is exercised.
            var support = SceneObject("SupportPanel").AddComponent(typeof(global::GameClient.PanelViewService).Assembly.GetType("SupportServicePanel", true));
            support.GetType().GetProperty("DescriptionText").SetValue(support, "The ravens stopped coming.");
            // The two dots in a row leave an empty label in the domain.
            support.GetType().GetProperty("EmailText").SetValue(support, "ned@winterfell..example");
            // CanExecute has to return false; an exception escaping it would fail the test.
            Assert.False(((global::Turbine.ComponentModel.ICommand)support.GetType().GetProperty("SubmitCommand").GetValue(support)).CanExecute(null));
        }

        /// <summary>
        /// Waits for at least one request, then returns the first one recorded.
        /// </summary>
        ReceivedRequest WaitForRequest()
        {
            Assert.True(SpinWait(() => game.Server.Requests.Count > 0), "no request reached the listener");
            return game.Server.Requests[0];
        }

        /// <summary>
        /// SpinUntil polls until the condition holds or ten seconds pass and returns false on
        /// timeout, so the caller's assert reports the failure.
        /// </summary>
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
            // Accepts ActivitiesModel's coroutine without ever stepping it, while queued tasks
            // still run at once.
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
            // Disposal runs OnDisposed; the test passes if that throws nothing and the model then
            // reports itself disposed.
            activities.Dispose();
            Assert.True(activities.IsDisposed);
        }

        [Fact]
        public void Real_money_offer_from_the_server_reaches_the_device_store_but_its_purchase_stays_unpaid()
        {
            // Every request gets the same offer list holding one product.
            game.Server.Handler = r => (200, "{\"available_offers\":[{\"product_id\":\"gold_pack_small\",\"price_tier\":\"tier1\"}]}");
            var iap = game.Get<global::GameClient.IapService>();
            iap.Initialize();
            global::GameClient.DeviceIapFlowFinishedEventArgs finished = null;
            iap.DeviceIapFlowFinished += (s, e) => finished = e;

            // Offers are fetched for the store platform the IAP service reports.
            var offers = game.Get<OfferServiceClient.OfferService>().GetOffersDeferred(iap.StorePlatform).Settle();
            Assert.True(offers.IsSucceeded, offers.Exception?.ToString());
            // The device store answers on the next frame.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { UnityEngine.UnityPlayerLoop.RunFrame(); return iap.IsInitialized; }, TimeSpan.FromSeconds(10)));
            Assert.Contains(iap.AllKnownProducts, p => p.definition.id == "gold_pack_small");

            // True means the purchase was started; the frames stepped below let the device store
            // answer.
            Assert.True(iap.BuyProductID("gold_pack_small", Guid.NewGuid()));
            // Waits until neither a purchase nor a claim is in progress.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { UnityEngine.UnityPlayerLoop.RunFrame(); return !iap.IsPurchasingOrClaiming; }, TimeSpan.FromSeconds(10)));

            // finished is set by the DeviceIapFlowFinished handler; if the event never fired it is
            // still null and this line throws.
            Assert.False(finished.PurchaseSucceeded);
            Assert.Equal("gold_pack_small", finished.ProductBeingPurchased.definition.id);
            // Nobody paid: no receipt was sent to the server to claim, only the offer list was read.
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("GET", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}", request.Path);
        }
    }
}
