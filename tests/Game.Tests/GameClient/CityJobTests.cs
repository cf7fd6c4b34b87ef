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
using ResearcherModel = global::GameClient.ResearcherModel;
using UsableItem = global::GameClient.UsableItem;
using UseItemArgs = global::GameClient.UseItemArgs;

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
            services.AddSingleton<global::GameClient.PropertyModel>();
            services.AddSingleton<ItemModel>();
            services.AddSingleton<BoostModel>();
            services.AddSingleton<ResearcherModel>();
            services.AddSingleton<global::GameClient.PushNotifications.NotificationService>();
            services.AddSingleton<global::GameClient.PlayerModel>();
            services.AddSingleton<PaperDollModel>();
            services.AddSingleton<global::GameClient.Allegiance.AllegianceModel>();
            services.AddSingleton<global::GameClient.Allegiance.OfferModel>();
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
            }), ("bldg_MaestersTower", new { PlatformType = ReservedDataID.BuildingBagFixed }), ("bldg_Smithy", new { PlatformType = ReservedDataID.BuildingBagFixed }));
            game.LoadStaticTable<GameConstantTable>(("FinishFreeSeconds", new { Value = 60 }), ("MaxBuildingLevel", new { Value = 10 }),
                ("TimeToGoldC1", new { Value = 1 }), ("TimeToGoldC2", new { Value = 1 }));
            game.LoadStaticTable<TroopTable>(("troop_Spearmen", new { CombatClass = "Infantry", TrainingCosts = new object[0], HealingCosts = new object[0] }));
            game.LoadStaticTable<TrapTable>();
            game.LoadStaticTable<ItemTable>(("curr_food", new { DefaultBag = ReservedDataID.WalletBag }), ("curr_gold", new { DefaultBag = ReservedDataID.WalletBag }));
            game.LoadStaticTable<CurrencyPropertyMapTable>();
            game.LoadStaticTable<ProgressionTable>();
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

        void Have(params (string Bag, InventoryItem Item)[] items) =>
            game.Get<InventoryCache>().UpdateInventory(Newtonsoft.Json.JsonConvert.DeserializeObject<InventoryResponse>(Answer(items)));

        /// <summary>Starts a job as the game runs it: on its UnityTaskScheduler over the MonoBehaviourHost, also the
        /// inventory cache's (RoninGame.InitializeInventoryCache), with the given services over the game's; frames run
        /// until it is done, as the answer comes back on another thread.</summary>
        void RunOnTheGamesScheduler(Action start, Func<bool> done, Action<IServiceCollection> services = null)
        {
            global::Turbine.Unity.MonoBehaviourHost.Shutdown();
            UnityEngine.UnityPlayerLoop.RunFrame();
            global::Turbine.Unity.MonoBehaviourHost.Initialize();
            var scheduler = new global::Turbine.Threading.Tasks.UnityTaskScheduler();
            var provider = new global::Turbine.DependencyInjection.CompositeServiceProvider(global::Turbine.ServiceProvider.Build(s =>
            {
                s.AddSingleton<global::Turbine.Threading.Tasks.IUnityTaskScheduler>(scheduler);
                services?.Invoke(s);
            }), game.Services);
            global::Turbine.ServiceProvider.Locator = () => provider;
            game.Get<InventoryCache>().UnityTaskScheduler = scheduler;
            try
            {
                start();
                for (int frame = 0; frame < 500 && !done(); frame++)
                {
                    System.Threading.Thread.Sleep(10);
                    UnityEngine.UnityPlayerLoop.RunFrame();
                }
            }
            finally
            {
                scheduler.Dispose();
                global::Turbine.Unity.MonoBehaviourHost.Shutdown();
                UnityEngine.UnityPlayerLoop.RunFrame();
            }
        }

        /// <summary>The barracks in slot 3 and the permanent builder (building it when upgrading): the barracks' entry in
        /// the building model.</summary>
        // Slot 3's platform, joined to its entry as PlatformSlotted.Start joins it, and selected.
        UnityEngine.GameObject SelectPlatform3()
        {
            var platform = new UnityEngine.GameObject("Platform3");
            platform.AddComponent<global::GameClient.ClickHandlerNoDrag>();
            var slotted = platform.AddComponent<global::GameClient.PlatformSlotted>();
            typeof(global::GameClient.PlatformSlotted).GetProperty("BuildingEntry").SetValue(slotted, game.Get<BuildingModel>().GetOrCreateBuildingEntryFromSlot(3));
            game.Get<BuildingSelectionService>().SelectedPlatform = slotted;
            return platform;
        }

        global::GameClient.BuildingModelEntry HaveBarracks(InventoryItem barracks, bool upgrading = false)
        {
            game.Get<BuildingModel>().Initialize();
            // The game always listens (TutorialTriggerService, MarchHUDTable).
            game.Get<BuildingModel>().BuildingUpgraded += upgraded => { };
            Have(("buildingExternal", barracks), ("builder", new InventoryItem { id = 1, item_def = ReservedDataID.BuilderPermanent, quantity = 1, producing_id = upgrading ? 77 : 0 }));
            return game.Get<BuildingModel>().GetOrCreateBuildingEntryFromSlot(3);
        }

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
        public void A_temporary_builder_that_runs_out_leaves_the_builder_list_and_the_permanent_one_stays_owned()
        {
            // BuilderModel (internal, as RoninGame registers it) hears the cache's update; the server answers with the
            // changed items only: the expired builder, deleted.
            game.LoadStaticTable<GameConstantTable>(("ExpectedMaxBuilders", new { Value = 2 }));
            object builders = Activator.CreateInstance(typeof(BuildingModel).Assembly.GetType("GameClient.BuilderModel"), game.Get<InventoryCache>());
            T Read<T>(string property) => (T)builders.GetType().GetProperty(property).GetValue(builders);
            var temporary = new InventoryItem { id = 2, item_def = ReservedDataID.BuilderTemporary, quantity = 1, slot = 1 };
            Have(("builder", new InventoryItem { id = 1, item_def = ReservedDataID.BuilderPermanent, quantity = 1 }), ("builder", temporary));
            Assert.False(Read<bool>("CanAddBuilder"));

            Have(("builder", new InventoryItem(temporary) { is_deleted = true }));

            Assert.Equal(1, Read<int>("NumBuildersOwned"));
            Assert.True(Read<IEnumerable<global::GameClient.BuilderModelEntry>>("BuilderList").Single(b => b.Slot == 0).IsOwned);
            Assert.True(Read<bool>("CanAddBuilder"));
        }

        [Fact]
        public void A_builder_upgrading_the_barracks_shows_on_its_HUD_tile_as_working()
        {
            // The city HUD's builder tile shows its slot's entry of BuilderModel's list (bound in the scene).
            game.LoadStaticTable<GameConstantTable>(("ExpectedMaxBuilders", new { Value = 2 }));
            object builders = Activator.CreateInstance(typeof(BuildingModel).Assembly.GetType("GameClient.BuilderModel"), game.Get<InventoryCache>());
            HaveBarracks(new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, level = 1, in_progress = Timer(300) }, upgrading: true);
            var hud = new UnityEngine.GameObject("BuilderTimer");
            hud.SetActive(false);
            var tile = hud.AddComponent<global::HUDTimerEntry_Builder>();

            tile.BuilderEntry = ((IEnumerable<global::GameClient.BuilderModelEntry>)builders.GetType().GetProperty("BuilderList").GetValue(builders)).Single(b => b.Slot == 0);
            UnityEngine.Object.DestroyImmediate(hud);

            Assert.False(tile.IsIdle);
            Assert.NotEqual("BUILDER_INACTIVE", tile.Text);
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
        public void A_research_partly_done_costs_in_its_detail_panel_the_gold_of_the_time_left_to_finish_now()
        {
            // The research's entry opens ResearchDetailPanelView (internal to the game) with itself as the panel's
            // init argument; the view's Update prices finishing now. The research is 900 s long, started 600 s ago.
            var tech = DataID.GetOrCreate("tech_Masonry");
            var time = DataID.GetOrCreate("prog_MasonryTime");
            var zero = DataID.GetOrCreate("prog_MasonryZero");
            StaticDataProvider.Get<ProgressionTable>().Progressions.Add(time.ID, new TableProgression<long>(time, new List<long> { 900 }));
            StaticDataProvider.Get<ProgressionTable>().Progressions.Add(zero.ID, new TableProgression<long>(zero, new List<long> { 0 }));
            game.LoadStaticTable<TechCategoryTable>(("techCategory_Economy", null));
            game.LoadStaticTable<TechTable>(("tech_Masonry", new
            {
                Category = DataID.GetOrCreate("techCategory_Economy"), MaxRanks = 3, TimeProgressionDID = time,
                PowerProgressionDID = zero, BuildingLevelReqProgressionDID = zero, RequiredResearch = new object[0], Costs = new object[0],
            }));
            game.LoadStaticTable<PropertyModderTable>(("tech_Masonry", new { PropMods = new object[0] }));
            var now = DateTime.UtcNow;
            Have(("research", new InventoryItem { id = 12, item_def = tech, quantity = 1, level = 1,
                in_progress = new InProgress { start_time = now.AddSeconds(-600), finish_time = now.AddSeconds(300) } }));
            var entry = Assert.Single(game.Get<ResearchModel>().ResearchInProgress);
            entry.Update(null, EventArgs.Empty); // the scheduler's tick that counts the entry down each frame
            var panel = new UnityEngine.GameObject("ResearchDetailsPanel");
            var view = (IInitializable)panel.AddComponent(typeof(ResearchModel).Assembly.GetType("GameShared.ResearchDetailPanelView", true));

            view.Initialize(entry, global::GameClient.PanelType.ResearchDetailsPanel);
            UnityEngine.UnityPlayerLoop.RunFrame();
            UnityEngine.Object.DestroyImmediate(panel);

            Assert.InRange(entry.TimeRemaining, 299, 300);
            Assert.Equal(global::GameClient.GoldConversionUtils.SecondsToGold(entry.TimeRemaining), entry.FinishNowCost);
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

        [Fact]
        public void Upgrade_patches_the_building_and_cancel_deletes_its_production_and_the_building_model_follows_both()
        {
            // BuildingUpgradeManager (a scene MonoBehaviour) calls BuildingService.UpgradeDeferred and hands the answer
            // to the inventory cache; the building panel's cancel runs BuildingModel.CancelConstructionDeferred on the
            // selected platform: slot 3's, joined to its entry as PlatformSlotted.Start joins it (without the scene's
            // progress bars) and selected while empty, as a building whose prefab is not loaded refuses selection.
            var platform = SelectPlatform3();
            game.LoadStaticTable<GameConstantTable>(("CancelBuildingConstructionRefundMult", new { Value = 0.5 }));
            var barracks = new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, level = 1 };
            var entry = HaveBarracks(barracks);
            game.Server.Handler = r => (200, Answer(("buildingExternal", r.Method == "PATCH" ? new InventoryItem(barracks) { in_progress = Timer(60) } : barracks),
                ("builder", new InventoryItem { id = 1, item_def = ReservedDataID.BuilderPermanent, quantity = 1, producing_id = r.Method == "PATCH" ? 77 : 0 })));
            var cache = game.Get<InventoryCache>();
            var service = game.Get<BuildingService>();

            var upgrade = service.UpgradeDeferred(77).Settle();
            cache.UpdateInventory(upgrade.Result);
            Assert.True(entry.IsUpgrading);
            game.Get<BuildingModel>().CancelConstructionDeferred().Settle();
            UnityEngine.Object.DestroyImmediate(platform);

            string building = $"/v1/player/{game.Account.Token.PlayerId}/building/77";
            Assert.Equal(new[] { "PATCH " + building, "DELETE " + building + "/production" }, game.Server.Requests.Select(r => r.Method + " " + r.Path));
            Assert.False(entry.IsUpgrading);
        }

        [Fact]
        public void Speed_up_with_items_patches_the_target_with_the_item_and_the_building_and_item_models_show_less_time_and_fewer_items()
        {
            // BuildingAccelerationModel calls BuildingService.SpeedupDeferred for the selected building; the answer
            // goes to the inventory cache.
            var speedup = DataID.GetOrCreate("item_Speedup_Building_5m");
            game.LoadStaticTable<ItemTable>(("item_Speedup_Building_5m", new { ItemType = "Speedup", DefaultBag = ReservedDataID.ItemBag }));
            var items = game.Get<ItemModel>();
            items.Initialize();
            var barracks = new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, level = 1, in_progress = Timer(900) };
            var entry = HaveBarracks(barracks, upgrading: true);
            Have(("item", new InventoryItem { id = 40, item_def = speedup, quantity = 3 }));
            game.Server.Handler = r => (200, Answer(("buildingExternal", new InventoryItem(barracks) { in_progress = Timer(300) }),
                ("item", new InventoryItem { id = 40, item_def = speedup, quantity = 1 })));

            var promise = game.Get<BuildingService>().SpeedupDeferred(77, speedup, 2).Settle();
            game.Get<InventoryCache>().UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("PATCH", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/speedupTarget/77", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(speedup.ID, (long)body["item_def"]);
            Assert.Equal(2, (int)body["item_amount"]);
            Assert.InRange(entry.ProductionModel.SecondsRemaining, 1, 300);
            Assert.True(items.TryGetItemEntry(speedup, out var left));
            Assert.Equal(1, left.Quantity);
        }

        [Fact]
        public void Speed_up_training_applies_the_answer_when_the_barracks_is_deselected_while_the_request_is_out()
        {
            // The training acceleration panel (initialized with the barracks' training) runs UseAccelerator for an item;
            // the player taps away before the answer comes.
            var speedup = DataID.GetOrCreate("item_Speedup_Troop_5m");
            game.LoadStaticTable<ItemTable>(("item_Speedup_Troop_5m", new { ItemType = "Speedup", DefaultBag = ReservedDataID.ItemBag }));
            var items = game.Get<ItemModel>();
            items.Initialize();
            var platform = SelectPlatform3();
            var selection = game.Get<BuildingSelectionService>();
            var training = new InventoryItem { id = 501, item_def = Spearmen, quantity = 25, in_progress = Timer(900) };
            Have((Barracks.ID + "_training", training), ("item", new InventoryItem { id = 40, item_def = speedup, quantity = 2 }));
            var entry = HaveBarracks(new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, level = 1, producing_id = 501 });
            game.Server.Handler = r => { selection.SelectedPlatform = null; return (200, Answer((Barracks.ID + "_training", new InventoryItem(training) { in_progress = Timer(600) }),
                ("item", new InventoryItem { id = 40, item_def = speedup, quantity = 1 }))); };
            var model = new TrainingAccelerationModel();
            model.Initialize(entry.TrainingModel, null);

            var promise = model.UseAccelerator(speedup, 1, null).Settle();
            UnityEngine.Object.DestroyImmediate(platform);

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            Assert.True(items.TryGetItemEntry(speedup, out var left));
            Assert.Equal(1, left.Quantity);
        }

        [Fact]
        public void Finish_now_with_gold_patches_the_finish_target_with_its_cost_and_the_building_is_done_a_level_up()
        {
            // The building panel's finish-now button runs BuildingModelEntry.FinishNowDeferred.
            var gold = DataID.GetOrCreate("curr_gold");
            var barracks = new InventoryItem { id = 77, item_def = Barracks, quantity = 1, slot = 3, level = 1, in_progress = Timer(900) };
            var entry = HaveBarracks(barracks, upgrading: true);
            long cost = entry.FinishNowCost;
            Have(("wallet", new InventoryItem { id = 2, item_def = gold, quantity = 1000 }));
            game.Server.Handler = r => (200, Answer(("buildingExternal", new InventoryItem(barracks) { level = 2, in_progress = null }),
                ("wallet", new InventoryItem { id = 2, item_def = gold, quantity = 1000 - cost })));

            var promise = entry.FinishNowDeferred(false, false).Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("PATCH", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/finishTarget/77", request.Path);
            Assert.Equal(cost, (long)JObject.Parse(request.Body)["item_amount"]);
            Assert.False(entry.IsUpgrading);
            Assert.Equal(2, entry.Level);
            Assert.Equal(1000 - cost, game.Get<CurrencyModel>().GetQuantity(gold.ID));
        }

        [Fact]
        public void Harvest_patches_the_building_and_the_currency_model_shows_the_harvested_food()
        {
            // HarvestUtils (the building's collect bubble) calls HarvestService.HarvestDeferred and its answer goes
            // to the inventory cache.
            var food = DataID.GetOrCreate("curr_food");
            var farm = new InventoryItem { id = 78, item_def = DataID.GetOrCreate("bldg_Farm"), quantity = 1, slot = 4, level = 1 };
            Have(("buildingExternal", farm), ("wallet", new InventoryItem { id = 3, item_def = food, quantity = 100 }));
            game.Server.Handler = r => (200, Answer(("wallet", new InventoryItem { id = 3, item_def = food, quantity = 160 }),
                ("buildingExternal", new InventoryItem(farm) { last_used = Now })));

            var promise = game.Get<HarvestServiceClient.HarvestService>().HarvestDeferred(78).Settle();
            game.Get<InventoryCache>().UpdateInventory(promise.Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("PATCH", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/building/78", request.Path);
            Assert.Equal(160, game.Get<CurrencyModel>().GetQuantity(food.ID));
        }

        [Fact]
        public void Boost_item_posts_the_boost_and_the_boost_model_shows_it_running()
        {
            // The boost panel's use button runs the item's type, SetBoostTime, as AddItemTypes registers it (under its
            // shared base type, as Item.GetItemType finds it).
            var item = DataID.GetOrCreate("item_Boost_Production");
            var boost = DataID.GetOrCreate("boost_Production");
            game.LoadStaticTable<ItemTable>(("item_Boost_Production", new { ItemType = "SetBoostTime", DefaultBag = ReservedDataID.ItemBag, BoostGranted = boost, BoostDuration = 3600 }));
            game.LoadStaticTable<BoostTable>(("boost_Production", new { Slot = 1 }));
            var boosts = game.Get<BoostModel>();
            boosts.Initialize();
            game.Server.Handler = r => (200, Answer(("boosts", new InventoryItem { id = 60, item_def = boost, quantity = 1, is_buff = true, last_used = Now, buff_end_time = Now.AddHours(1) })));

            var promise = ((UsableItem)game.Get<SetBoostTime>()).UseItemDeferred(new UseItemArgs { Item = item, Quantity = 1 }).Settle();

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}", request.Path);
            Assert.Equal(item.ID, (long)JObject.Parse(request.Body)["item_def"]);
            Assert.True(boosts.TryGetItemOfType(boost, out var running));
            Assert.True(running.IsActive);
        }

        [Fact]
        public void A_boost_that_ends_has_the_boost_bag_fetched_again_once()
        {
            var boost = DataID.GetOrCreate("boost_Production");
            game.LoadStaticTable<BoostTable>(("boost_Production", new { Slot = 1 }));
            InventoryMaintainers.ConfigureMaintainers();
            var boosts = game.Get<BoostModel>();
            boosts.Initialize();
            var running = new InventoryItem { id = 60, item_def = boost, quantity = 1, is_buff = true, last_used = Now, buff_end_time = DateTime.UtcNow.AddMilliseconds(300) };
            Have(("boosts", running));
            game.Server.Handler = r => (200, Answer(("boosts", running)));
            System.Threading.Thread.Sleep(400);

            // Two frames after the boost ended, each followed by the boost panel reading the bag.
            var cache = game.Get<InventoryCache>();
            for (int frame = 0; frame < 2; frame++)
            {
                boosts.Update(this, EventArgs.Empty);
                Assert.True(cache.GetItemsDeferred((long)ReservedDataID.BoostBag).Settle().IsSucceeded);
            }

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("GET", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}", request.Path);
        }

        [Fact]
        public void Maesters_tower_built_as_the_game_builds_a_fixed_building_counts_as_a_researcher()
        {
            // A fixed building is built in slot -1 (BuildingSelectionService.SelectedPlatformSlot for a platform
            // that is not slotted) and the server keeps no slot for it; ResearcherModel reads the tower from the
            // fixed buildings' bag as researcher slot 0.
            var tower = new InventoryItem { id = 90, item_def = ReservedDataID.MaestersTower, quantity = 1, in_progress = Timer(5) };
            game.LoadStaticTable<TechTable>();
            game.LoadStaticTable<TechCategoryTable>();
            var researchers = game.Get<ResearcherModel>();
            game.Server.Handler = r => (200, Answer(("buildingFixed", tower)));

            var promise = game.Get<BuildingService>().CreateDeferred(ReservedDataID.MaestersTower, -1).Settle();
            game.Get<InventoryCache>().UpdateInventory(promise.Result);

            Assert.Equal(1, researchers.NumResearchers);
            Assert.Equal(ReservedDataID.MaestersTower, researchers.SlotToResearcher[0].DataID);
        }

        [Fact]
        public void Forge_posts_the_recipe_on_the_players_forge_and_the_forge_shows_what_it_crafts()
        {
            // The forge screen's craft button submits through ForgingHelper.ForgeGearClientSubmit; its answer goes
            // to the inventory cache (ForgeCraftingManager).
            var helmet = DataID.GetOrCreate("equip_Helmet");
            game.LoadStaticTable<ItemTable>(("equip_Helmet", new { ItemType = "Equipment", DefaultBag = ReservedDataID.EquipmentBag }));
            game.LoadStaticTable<RecipeTable>(("equip_Helmet", new { Materials = new object[0], Time = 5 }));
            game.Get<BuildingModel>().Initialize();
            var smithy = new InventoryItem { id = 80, item_def = ReservedDataID.ForgeBuilding, quantity = 1, slot = -1, level = 1 };
            Have(("buildingFixed", smithy));
            game.Server.Handler = r => (200, Answer(("crafting", new InventoryItem { id = 81, item_def = helmet, quantity = 1, level = 1, in_progress = Timer(5) }),
                ("buildingFixed", new InventoryItem(smithy) { producing_id = 81 })));
            var answer = new global::Turbine.Threading.Deferrable.Deferred<InventoryResponse>();

            ForgingHelper.ForgeGearClientSubmit(StaticDataProvider.Get<RecipeTable>().Get(helmet), null, null, answer);
            game.Get<InventoryCache>().UpdateInventory(answer.Promise.Settle().Result);

            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/equipment", request.Path);
            var body = JObject.Parse(request.Body);
            Assert.Equal(helmet.ID, (long)body["recipe_def"]);
            Assert.Equal(80, (long)body["forge_building"]);
            var crafting = game.Get<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding).CraftingModel;
            Assert.Equal(81, crafting.ProductionTarget);
            Assert.Equal(helmet, crafting.ItemCrafting.DID);
        }

        /// <summary>Stands in for the game's CommonErrorHandler: the failures reported to the player.</summary>
        sealed class ReportedErrors : global::GameShared.Error.IErrorHandler<global::ServiceClients.CommonError>
        {
            public readonly List<global::ServiceClients.CommonError> Reported = new List<global::ServiceClients.CommonError>();

            public bool Handle(GameException<global::ServiceClients.CommonError> error)
            {
                Reported.Add(error.status);
                return true;
            }
        }

        [Fact]
        public void Forge_finish_now_for_gold_whose_answer_moves_the_item_to_the_equipment_bag_reports_no_failure()
        {
            // The forge's finish-now confirm dialog runs the craft's ConfirmedFinishCraftNowCommand; the server moves the
            // finished item out of the crafting bag into the equipment bag.
            var helmet = DataID.GetOrCreate("equip_Helmet");
            game.LoadStaticTable<ItemTable>(("equip_Helmet", new { ItemType = "Equipment", DefaultBag = ReservedDataID.EquipmentBag }));
            game.Get<BuildingModel>().Initialize();
            var crafted = new InventoryItem { id = 81, item_def = helmet, quantity = 1, level = 1, in_progress = Timer(300) };
            Have(("crafting", crafted), ("wallet", new InventoryItem { id = 2, item_def = DataID.GetOrCreate("curr_gold"), quantity = 1000 }),
                ("buildingFixed", new InventoryItem { id = 80, item_def = ReservedDataID.ForgeBuilding, quantity = 1, slot = -1, level = 1, producing_id = 81 }));
            game.Server.Handler = r => (200, Answer(("equipment", new InventoryItem(crafted) { in_progress = null })));
            var crafting = game.Get<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding).CraftingModel;
            // The UI scene's panel stack.
            var stack = new UnityEngine.GameObject("PanelViewStack");
            stack.AddComponent<global::GameClient.PanelViewStack>();
            var errors = new ReportedErrors();

            RunOnTheGamesScheduler(() => crafting.ConfirmedFinishCraftNowCommand.Execute(null),
                () => game.Get<InventoryCache>().GetItems(ReservedDataID.EquipmentBag).Count > 0,
                s => s.AddSingleton<global::GameShared.Error.IErrorHandler<global::ServiceClients.CommonError>>(errors));
            UnityEngine.Object.DestroyImmediate(stack);

            Assert.Equal(81, Assert.Single(game.Get<InventoryCache>().GetItems(ReservedDataID.EquipmentBag)).id);
            Assert.Empty(errors.Reported);
        }

        [Fact]
        public void Equip_posts_the_item_to_its_slot_and_the_paper_doll_bag_holds_it_there()
        {
            // The forge's gear panel and the paper doll's slot list run EquipmentModelEntry.EquipDeferred; the answer
            // replaces the equipment and paper doll bags, which EquipmentModel reads.
            var helmet = DataID.GetOrCreate("equip_Helmet");
            game.LoadStaticTable<ItemTable>(("equip_Helmet", new { Name = "equip_Helmet", ItemType = "Equipment", DefaultBag = ReservedDataID.EquipmentBag, EquipmentSlot = DataID.GetOrCreate("slot_Head") }));
            game.LoadStaticTable<EquipmentSlotTable>(("slot_Head", new { SlotNumber = 1 }));
            game.LoadStaticTable<PropertyModderTable>(("equip_Helmet", new { PropMods = new object[0] }));
            var power = DataID.GetOrCreate("prog_EquipmentPower");
            StaticDataProvider.Get<ProgressionTable>().Progressions.Add(power.ID, new TableProgression<long>(power, new List<long> { 10 }));
            game.LoadStaticTable<PowerTable>(("equip_Helmet", new { PowerProgression = power }));
            // The signed-in player, whose paper doll the model binds to (set at login).
            game.Get<global::GameClient.PlayerModel>().MyPlayer = new global::GameClient.PlayerInfo { PlayerId = game.Account.Token.PlayerId };
            game.Get<global::GameClient.Allegiance.AllegianceModel>().MyAllegiance = new global::GameClient.Allegiance.AllegiancePlayer { PlayerID = game.Account.Token.PlayerId };
            var owned = new InventoryItem { id = 82, item_def = helmet, quantity = 1, level = 1 };
            Have(("equipment", owned));
            game.Server.Handler = r => (200, Answer(("paperdoll", new InventoryItem(owned) { slot = 1 })));

            var promise = new global::GameClient.EquipmentModelEntry(helmet, 1, 82).EquipDeferred().Settle();

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            var request = Assert.Single(game.Server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal($"/v1/player/{game.Account.Token.PlayerId}/slot/1", request.Path);
            Assert.Equal(82, (long)JObject.Parse(request.Body)["item_id"]);
            var worn = Assert.Single(game.Get<InventoryCache>().GetItems(ReservedDataID.PaperDoll));
            Assert.Equal((82L, 1), (worn.id, worn.slot));
            Assert.Empty(game.Get<InventoryCache>().GetItems(ReservedDataID.EquipmentBag));
        }

        [Fact]
        public void Researcher_item_used_from_the_upsell_dialog_counts_before_the_research_is_retried()
        {
            // ResearcherModel.PurchaseResearcherDialogDeferred's dialog; ResearchDetailPanelView.StartResearch retries on
            // its confirm and reads NumResearchers.
            var item = ReservedDataID.Researcher2Item;
            game.LoadStaticTable<ItemTable>(("item_researcher_2_2d", new { ItemType = "ItemBox", DefaultBag = ReservedDataID.ItemBag }));
            game.LoadStaticTable<TechTable>();
            game.LoadStaticTable<TechCategoryTable>();
            game.Get<ItemModel>().Initialize();
            var researchers = game.Get<ResearcherModel>();
            Have(("buildingFixed", new InventoryItem { id = 90, item_def = ReservedDataID.MaestersTower, quantity = 1 }),
                ("item", new InventoryItem { id = 41, item_def = item, quantity = 1 }));
            game.Server.Handler = r => (200, Answer(("item", new InventoryItem { id = 41, item_def = item, quantity = 0 }),
                ("researcher", new InventoryItem { id = 42, item_def = DataID.GetOrCreate("researcher_Temporary"), quantity = 1, slot = 1, buff_end_time = Now.AddDays(2) })));
            int? researchersAtRetry = null;
            var dialog = new global::GameClient.ItemUseOrPurchaseDialogModel { OnConfirmCallback = () => researchersAtRetry = researchers.NumResearchers };
            dialog.ItemStaticData = StaticDataProvider.Get<ItemTable>().Get(item);

            RunOnTheGamesScheduler(() => dialog.ConfirmUseCommand.Execute(null), () => researchersAtRetry != null);

            Assert.Equal(2, researchersAtRetry);
        }
    }
}
