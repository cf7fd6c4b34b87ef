/*
 * Builds a game service container shaped like the client's and writes map content to a temp
 * directory: one terrain chunk bundle and one POI bundle. It then loads static tables for map
 * layers, node types and the seat, and fakes the map service so it answers the home request, the
 * grid-size request and every other path with four nodes. Tests drive promises by running Unity
 * frames through Run until they complete. They then check taps, selection notifications, the node
 * finder and a stylesheet reload. Dispose tears down the game, the scheduler and the host, and
 * deletes the content directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using GameClient;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using Game.Tests.ServiceClients;
using Newtonsoft.Json;
using Turbine;
using Turbine.Assets;
using Turbine.Client;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.Resources;
using Turbine.Resources.ResourceProviders.Physical;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using Xunit;
using PlayerModel = global::GameClient.PlayerModel;
using AllegianceModel = global::GameClient.Allegiance.AllegianceModel;
using AllegiancePlayer = global::GameClient.Allegiance.AllegiancePlayer;
using SeatsOfPowerModel = global::GameClient.SeatsOfPower.SeatsOfPowerModel;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The world map as the combat map joins it: CombatMapModel's layered map, its terrain read from the content's
    /// chunk bundle through the asset bundle manager, its POI layer from the content's POI data, its node layers fed
    /// by the map search, answered as the server answers it; a tap and the node finder read those layers.
    /// </summary>
    [Collection(global::Game.Tests.Turbine.Unity.UnityPlayerCollection.Name)]
    public class WorldMapJobTests : IDisposable
    {
        /// <summary>
        /// The only DataID in the terrain atlas and on every tile of the chunk, so any tap that
        /// lands on no node resolves to this terrain type.
        /// </summary>
        static readonly DataID Grass = DataID.GetOrCreate("Crownlands_Flat_Grass");
        /// <summary>
        /// The seat is placed twice: as a POI at (30,30) sized 3 in the POI bundle, and as node
        /// 1000001 at the same spot in the search answer, so a tap at (31,31) falls on both.
        /// </summary>
        static readonly DataID Seat = DataID.GetOrCreate("sop_old_keep");
        /// <summary>
        /// Each test instance writes its bundles into its own directory, which the physical
        /// resource provider reads. This is why the stylesheet test can add a bundle file after the
        /// container is built.
        /// </summary>
        readonly string content = Path.Combine(Path.GetTempPath(), "map-content-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Created after the host is re-initialized, registered as the IUnityTaskScheduler, and
        /// disposed after the game that uses it.
        /// </summary>
        readonly UnityTaskScheduler scheduler;
        readonly GameHarness game;
        /// <summary>
        /// Owner of node 2, a castle next to the player's own, so that keep is filtered as an
        /// enemy's rather than the player's.
        /// </summary>
        readonly Guid other = Guid.NewGuid();

        public WorldMapJobTests()
        {
            // A fresh host, as GameBase.Initialize makes one on the Unity thread.
            MonoBehaviourHost.Shutdown();
            // A frame runs between Shutdown and Initialize, matching the Shutdown-then-frame order
            // Dispose uses.
            UnityPlayerLoop.RunFrame();
            MonoBehaviourHost.Initialize();
            scheduler = new UnityTaskScheduler();
            // The content must exist before the container is configured, because the resource
            // manager registered below is handed this database.
            ResourceDatabase assets = MapContent();
            game = new GameHarness(services =>
            {
                // As RoninGame.ConfigureServices registers them.
                services.AddSingleton<IUnityTaskScheduler>(scheduler);
                services.AddSingleton<DateTimeService>();
                services.AddGameModeManager();
                services.AddSingleton<RoninFeedService>();
                services.AddSingleton<PlayerModel>();
                services.AddSingleton<AllegianceModel>();
                services.AddSingleton<MapObjectMetadataCache>();
                services.AddSingleton<MarchMetadataCache>();
                services.AddMapSearchCache();
                services.AddSingleton<MarchMapObjectCache>();
                services.AddSingleton<CombatMapModel>();
                services.AddSingleton<MapSelectionModel>();
                services.AddSingleton<NodeTypeLookupService>();
                services.AddSingleton<NodeFinderService>();
                services.AddSingleton<SeatsOfPowerModel>();
                services.AddMapPresentationService();
                services.AddSingleton<StyleSheetLocalizerCacheService>();
                services.AddSingleton(new RStarTreeConfig());
                global::GameClient.IServiceCollectionExtensions.AddAnalytics(services);
                // The content as the client bootstrapper makes it reachable: the asset database and the bundles.
                var resources = new ResourceManager(assets, new PhysicalResourceProvider(content, ClientBootstrapperResourcePathFormatter.Default));
                services.AddSingleton<IResourceDatabase>(assets);
                services.AddSingleton<IResourceManager>(resources);
                // The residency manager wraps the same resource manager instance that is
                // registered above.
                services.AddSingleton<IResourceResidencyManager>(new ResourceResidencyManager(new ResourceResidencyManagerOptions(), resources));
                services.AddAssetBundleManager();
            });
            // Writes a DataID in its JSON form, so the atlas in the layer table lists Grass
            // exactly as the serializer reads it back.
            string Did(DataID did) => JsonConvert.SerializeObject(did);
            // MaxCoords 49,49 with a 50x50 ChunkSize means one terrain chunk covers the whole map;
            // with the terrain_ prefix, that chunk is the terrain_0-0 asset that MapContent
            // writes. Deco is an R*-tree layer and Poi a plain layer.
            game.LoadStaticData<MapLayerMetadataTable>("{\"LayerMetadata\":{" +
                "\"Terrain\":{\"$type\":\"GameShared.Map.ByteAtlasMapLayerMetadata, Game\",\"LayerType\":\"Terrain\",\"MaxCoords\":\"49, 49\",\"ChunkSize\":\"50, 50\"," +
                "\"ChunkFilenamePrefix\":\"terrain_\",\"IDAtlas\":{\"$type\":\"GameShared.Map.ByteToDataIDAtlas, Game\",\"dataIDs\":[" + Did(Grass) + "]}}," +
                "\"Deco\":{\"$type\":\"GameShared.Map.RStarLayerMetadata, Game\",\"LayerType\":\"Deco\",\"MaxCoords\":\"49, 49\",\"ChunkFilenamePrefix\":\"deco_\",\"RootFilename\":\"deco_root\",\"MaxSubTreesToLoad\":16,\"SubTreesToUnloadAtATime\":4}," +
                "\"Poi\":{\"$type\":\"GameShared.Map.MapLayerMetadata, Game\",\"LayerType\":\"Poi\",\"MaxCoords\":\"49, 49\",\"ChunkSize\":\"50, 50\"}}}");
            // The monster the search returns, by its row name.
            game.LoadStaticRows<MonstersTable>("npc_bandits");
            // The seat and what its model entry reads (SeatsOfPowerModelEntry: kingdom, banner, owner's name and title).
            game.LoadStaticTable<SeatOfPowerTable>((Seat.Name, new { InteractableOnMap = true, Banner = DataID.GetOrCreate("house_default"), OwnerName = "SOP_OLD_KEEP_OWNER", OwnerTitle = DataID.GetOrCreate("title_old_keep_lord") }));
            game.LoadStaticRows<KingdomMetaDataTable>();
            game.LoadStaticRow<BannerHouseTable>("house_default", ",\"BannerDesc\":{}");
            game.LoadStaticRows<TitleMetadataTable>("title_old_keep_lord");
            game.LoadStaticTable<GameConstantTable>(("SoPRequestGracePeriod", new { Value = 1 }), ("SoPRequestMaxSize", new { Value = 10 }));
            game.LoadStaticRows<ResourcesSharedDataTable>();
            game.LoadStaticRows<MapObjectMetadataTable>();
            game.LoadStaticRows<TerrainTileMetadataTable>(Grass.Name);
            // Maps node definitions to node types. Castle and seat types are split again by the
            // filter table below into mine/enemy and neutral, while the monster's type has no
            // filter row; the tests expect that type as is.
            game.LoadStaticTable<NodeToTypeTable>(("player_castle", new { NodeType = DataID.GetOrCreate("nodeType_playerkeep") }),
                ("npc_bandits", new { NodeType = DataID.GetOrCreate("nodeType_monster") }), (Seat.Name, new { NodeType = DataID.GetOrCreate("nodeType_seatofpower") }));
            game.LoadStaticTable<NodeTypeFilterTable>(("nodeType_playerkeep", new { Mine = DataID.GetOrCreate("nodeType_playerkeep_mine"), Enemy = DataID.GetOrCreate("nodeType_playerkeep_enemy") }),
                ("nodeType_seatofpower", new { Neutral = DataID.GetOrCreate("nodeType_seatofpower_neutral") }));
            // Metadata for every type a tap can end on, including nodeType_terrain for a tap that
            // hits no node.
            game.LoadStaticRows<NodeTypeMetadataTable>("nodeType_terrain", "nodeType_monster", "nodeType_playerkeep_mine", "nodeType_playerkeep_enemy", "nodeType_seatofpower_neutral");

            // The player's home and the map's nodes, as the map service answers them.
            game.Server.Handler = r =>
                r.Path == $"/v1/home/{Me}" ? (200, "{\"map_id\":1,\"home\":" + Node(1, ReservedDataID.PlayerCastle, 14, 10, 2, Me) + "}")
                : r.Path == "/v1/static/clientgridsize" ? (200, "{\"x\":15,\"y\":20,\"max_width\":60,\"max_height\":80}")
                : (200, "{\"nodes\":[" + Node(1, ReservedDataID.PlayerCastle, 14, 10, 2, Me) + "," + Node(2, ReservedDataID.PlayerCastle, 18, 10, 2, other) + "," +
                    Node(1000000, DataID.GetOrCreate("npc_bandits"), 20, 12, 1, null) + "," + Node(1000001, Seat, 30, 30, 3, null) + "],\"metadata\":{\"owners\":{}}}");
            game.Get<DateTimeService>(); // the game's clock (DateTimeService.Current)
            // RoninGame initializes the search cache; the combat map scene holds the presenter the layers report to.
            game.Get<MapSearchCache>().Initialize();
            var presenter = new GameObject("MapPresenter");
            // Deactivated before the component is added, so Unity does not call the presenter's
            // Awake; it only needs to exist as the value the layers report to.
            presenter.SetActive(false);
            game.Get<IValueOwner<MapPresenter>>().Value = presenter.AddComponent<ScenePresenter>();
            game.Get<AllegianceModel>().MyAllegiance = new AllegiancePlayer { PlayerID = Me };
        }

        public void Dispose()
        {
            // The game goes first because its services were registered with the scheduler disposed
            // next.
            game.Dispose();
            scheduler.Dispose();
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            // An IOException while removing the content directory is swallowed so cleanup cannot
            // fail the test.
            try { Directory.Delete(content, true); } catch (IOException) { }
        }

        /// <summary>
        /// The signed-in player; the home request path and node 1's owner both use it.
        /// </summary>
        Guid Me => game.Account.Token.PlayerId;

        /// <summary>
        /// Builds one node's JSON. owner_id is left out when owner is null (monster and seat), and
        /// level is 1 for every node, which the finder test depends on. Example: Node(2, castle,
        /// 18, 10, 2, other) places a 2x2 node at x 18, y 10.
        /// </summary>
        static string Node(long id, DataID def, int x, int y, int size, Guid? owner) =>
            "{\"node_id\":" + id + ",\"node_def\":" + def.ID + (owner == null ? "" : ",\"owner_id\":\"" + owner + "\"") + ",\"level\":1," +
            "\"location\":{\"x\":" + x + ",\"y\":" + y + ",\"w\":" + size + ",\"h\":" + size + "}}";

        /// <summary>
        /// The terrain layer's one chunk, every tile grass, in the game's chunk format, and the POI layer's data, the
        /// seat in an R*-tree as the map editor's PoiLayerSerializer writes it, each in its bundle.
        /// </summary>
        ResourceDatabase MapContent()
        {
            var atlas = new ByteToDataIDAtlas();
            atlas.RegisterDataID(Grass);
            // 50 by 50 tiles fill the single chunk the terrain metadata describes.
            var tiles = new SerializableTerrainTile[50, 50];
            for (int x = 0; x < 50; ++x)
                for (int y = 0; y < 50; ++y)
                    tiles[x, y] = new SerializableTerrainTile(TerrainType.Crownlands_Flat_Grass, new TerrainDisplayTile(Grass), false);
            var chunk = new ToolsShared.MapGeneration.GeneratedTerrainChunk(new TerrainChunk(new MapRect(0, 0, 49, 49), tiles), atlas);
            Directory.CreateDirectory(content);
            // The bundle file name and the entry path inside the zip match the database entries
            // added below, which name the terrain_chunks bundle and Assets/Map/terrain_0-0.bytes.
            using (var zip = ZipFile.Open(Path.Combine(content, "terrain_chunks.unity3d"), ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry("Assets/Map/terrain_0-0.bytes").Open())
            using (Stream bytes = new ToolsShared.MapGeneration.TerrainChunkBinarySerializer().Serialize(chunk))
            {
                bytes.CopyTo(entry);
            }
            // Tree nodes read their size limits from the registered RStarTreeConfig, as the game registers it.
            using (new global::Game.Tests.GameShared.Support.ServicesContext(s => s.AddSingleton(new RStarTreeConfig())))
            using (var zip = ZipFile.Open(Path.Combine(content, "poi.unity3d"), ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry("Assets/Map/poiData.bytes").Open())
            using (Stream bytes = new CompactJsonSerializer().Serialize(new RStarTree<IMapObject> { new PoiObject(Seat, new MapRect(30, 30, 3, 3)) }))
            {
                bytes.CopyTo(entry);
            }
            // Each asset entry names the bundle that holds it. The POI asset is registered under
            // PoiMapLayer.Filename, the name the POI layer looks up.
            var assets = new ResourceDatabase();
            assets.AddEntry(new AssetBundleResourceDatabaseEntry("terrain_chunks", 1, "Assets/Map", "0", 0u, 0, "0", new List<ResourceId>(), new List<ResourceId>()));
            assets.AddEntry(new AssetInfoResourceDatabaseEntry("terrain_0-0", 1, "Assets/Map/terrain_0-0.bytes", "0", "terrain_chunks"));
            assets.AddEntry(new AssetBundleResourceDatabaseEntry("poi", 1, "Assets/Map", "0", 0u, 0, "0", new List<ResourceId>(), new List<ResourceId>()));
            assets.AddEntry(new AssetInfoResourceDatabaseEntry(PoiMapLayer.Filename, 1, "Assets/Map/poiData.bytes", "0", "poi"));
            return assets;
        }

        /// <summary>Runs frames until the promise completes.</summary>
        static T Run<T>(T promise) where T : IPromiseBase
        {
            // Polls for up to 20 seconds, running a frame and sleeping 5 ms each pass, since
            // promises here complete on the Unity player loop.
            var clock = Stopwatch.StartNew();
            while (!promise.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                UnityPlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
            // Checked after the loop, so a timeout and a failure both fail the test. A timeout has
            // no exception, so its message is null; a failure reports its exception.
            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            // Returns the same promise so callers can read its Result.
            return promise;
        }

        /// <summary>The map search the combat map makes for its area of interest.</summary>
        CombatMapModel SearchedMap()
        {
            var map = game.Get<CombatMapModel>();
            // Set before searching, because the search below is made for exactly this area; 0..40
            // contains all four nodes, including the seat at 30,30.
            map.AreaOfInterest = new MapRect(0, 0, 40, 40);
            // The home request is awaited first, ahead of the map search.
            Run(game.Get<PlayerModel>().PlayerHomePromise);
            Run(game.Get<MapSearchCache>().UpdateCacheIfNeeded(map.AreaOfInterest));
            return map;
        }

        /// <summary>A tap on the map at a coordinate, as the combat map's input gives it; the tapped node's type.</summary>
        string TapAt(MapSelectionData selection, float x, float y)
        {
            var tapped = new Deferred();
            // The callback passed here resolves the deferred, so Run waits until the selection has
            // been applied.
            selection.SetSelectedMapCoord(new MapCoord(x, y), () => tapped.Succeed());
            Run(tapped.Promise);
            // Null when the selection has no node type.
            return selection.SelectedNodeType?.DID.Name;
        }

        [Fact]
        public void A_tap_selects_the_searched_node_under_it_with_its_node_type_or_the_terrain()
        {
            // The POI layer's data loaded, as the presenter's first query of the layer loads it; the search then gives
            // the seat its node's id.
            IMapLayer pois = game.Get<CombatMapModel>().LayeredMap.GetLayer(MapLayerType.Poi);
            // Runs before the search, matching the order the existing comment describes.
            Run(pois.LoadDeferred(pois.Extents));
            SearchedMap();
            var selection = game.Get<MapSelectionModel>().CurrentSelection;
            string Tap(float x, float y) => TapAt(selection, x, y);

            // Node 1 at (14,10) is owned by Me, so the castle type filters to its mine variant.
            Assert.Equal("nodeType_playerkeep_mine", Tap(14, 10));
            Assert.Equal(1, selection.SelectedMapNode.InstanceID);
            // (19,11) lies inside node 2's 2x2 square at (18,10), owned by other, so the castle
            // filters to enemy.
            Assert.Equal("nodeType_playerkeep_enemy", Tap(19, 11));
            Assert.Equal("nodeType_monster", Tap(20, 12));
            Assert.Equal(1000000, selection.SelectedMapNode.InstanceID);
            // (31,31) lies inside the seat's 3x3 square at (30,30); the seat's type has only a
            // neutral filter.
            Assert.Equal("nodeType_seatofpower_neutral", Tap(31, 31));
            Assert.Equal(1000001, selection.SelectedMapNode.InstanceID);
            // (33,31) is just past the seat's third column and on no node, so the tap falls
            // through to terrain, clears the node and leaves the grass tile selected.
            Assert.Equal("nodeType_terrain", Tap(33, 31));
            Assert.Null(selection.SelectedMapNode);
            Assert.Equal(Grass, selection.SelectedTerrainObject.TypeID);
        }

        [Fact]
        public void A_tap_off_the_seat_stops_the_seats_owner_updates_reaching_the_selection()
        {
            IMapLayer pois = game.Get<CombatMapModel>().LayeredMap.GetLayer(MapLayerType.Poi);
            Run(pois.LoadDeferred(pois.Extents));
            SearchedMap();
            var selection = game.Get<MapSelectionModel>().CurrentSelection;
            // The seat is selected first, then the monster, so the seat is no longer the selection
            // when its data arrives.
            TapAt(selection, 31, 31);
            TapAt(selection, 20, 12);
            int populated = 0;
            // Registered after both taps, so only populations that happen later are counted.
            selection.RegisterForDataPopulated(() => ++populated);
            // From here on every request gets a seat answer keyed by the seat's ID.
            game.Server.Handler = r => (200, "{\"seats\":{\"" + Seat.ID + "\":{}},\"metadata\":{\"owners\":{}}}");

            // The seat's data arrives from the server while the monster stays selected.
            Run(game.Get<SeatsOfPowerModel>().UpdateSeatDataIfNeededDeferred(Seat));

            Assert.Equal(1000000, selection.SelectedMapNode.InstanceID);
            // Zero calls: the seat update did not populate the monster's selection.
            Assert.Equal(0, populated);
        }

        [Fact]
        public void A_destroyed_monster_notifier_no_longer_hears_selection_changes()
        {
            // The combat map's NPC layer, whose monsters carry the notifier.
            var npcLayer = new GameObject("NpcLayer");
            // Kept inactive for the same reason as the presenter: the renderer component is added
            // without Unity running Awake on it.
            npcLayer.SetActive(false);
            ((ScenePresenter)game.Get<IValueOwner<MapPresenter>>().Value).Renders(MapLayerType.Npc, npcLayer.AddComponent<NpcRenderer>());
            var selection = game.Get<MapSelectionModel>();
            var monster = new GameObject("Monster");
            var notifier = monster.AddComponent<MonsterSelectionNotifier>();
            // After one frame the notifier is expected among SelectionChanged's targets.
            UnityPlayerLoop.RunFrame();
            Assert.Contains(notifier, selection.SelectionChanged.GetInvocationList().Select(d => d.Target));

            UnityEngine.Object.Destroy(monster);
            // Unity's Object.Destroy takes effect at the end of the frame, so a frame must run
            // before checking.
            UnityPlayerLoop.RunFrame();

            // SelectionChanged can be null once no handler remains, hence the null-conditional and
            // the empty fallback.
            Assert.DoesNotContain(notifier, selection.SelectionChanged?.GetInvocationList().Select(d => d.Target) ?? new object[0]);
        }

        [Fact]
        public void The_node_finder_finds_the_searched_monster_of_the_level()
        {
            SearchedMap();
            var finder = game.Get<NodeFinderService>();
            var sent = new List<Avro.Specific.ISpecificRecord>();
            // Captures every analytics event sent during the search, to compare the start and
            // found events.
            game.Get<AnalyticsManager>().SendingEvent += (_, e) => sent.Add(e.Event);

            // Every node built by Node has level 1; the monster is the only npc_bandits node, at
            // (20,12).
            finder.TargetNodeLevel = 1;
            finder.StartSearchForMonsterCamp();

            Assert.True(finder.IsSearching);
            Assert.Equal(1000000, finder.SelectedNode.InstanceID);
            Assert.Equal(20, finder.SelectedLocation.Value.X);
            // The monster is found in the first pass, and reported under the search that found it.
            Assert.Equal(sent.OfType<NodeFinderStart>().Single().search_guid, sent.OfType<NodeFinderFound>().Single().search_guid);
        }

        [Fact]
        public void A_stylesheet_whose_bundle_failed_to_load_loads_on_the_next_request()
        {
            // Cast so asset entries can be added after the container is built.
            var assets = (ResourceDatabase)game.Get<IResourceDatabase>();
            assets.AddEntry(new AssetBundleResourceDatabaseEntry("styles", 1, "Assets/Styles", "0", 0u, 0, "0", new List<ResourceId>(), new List<ResourceId>()));
            // The entry and its bundle are registered, but no styles.unity3d file exists yet in
            // content.
            assets.AddEntry(new AssetInfoResourceDatabaseEntry("style.en", 1, "Assets/Styles/style.en.txt", "0", "styles"));
            var styles = game.Get<StyleSheetLocalizerCacheService>();

            // The styles bundle is not on the device yet, so the first load fails.
            var failed = styles.LoadStyleSheetDeferred("en");
            // Same polling as Run but without asserting success, because this load is expected to
            // fail.
            for (var clock = Stopwatch.StartNew(); !failed.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(20); Thread.Sleep(5)) UnityPlayerLoop.RunFrame();
            Assert.True(failed.IsFailed);
            // The bundle file is written only after the failed load, so the second request must
            // load it afresh.
            using (var zip = ZipFile.Open(Path.Combine(content, "styles.unity3d"), ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("Assets/Styles/style.en.txt").Open()))
            {
                entry.Write(".title { color: gold; }");
            }

            Assert.Equal(".title { color: gold; }", Run(styles.LoadStyleSheetDeferred("en")).Result.text);
        }

        /// <summary>The combat map scene's presenter, which the layers tell of their changes; it draws nothing here.</summary>
        sealed class ScenePresenter : MapPresenter
        {
            public ScenePresenter()
            {
                // The renderer map is left empty here so that Renders can fill it for a layer.
                renderersByLayer = new Dictionary<MapLayerType, ILayerRenderer>();
            }

            /// <summary>
            /// Adds or replaces the renderer for a layer.
            /// </summary>
            public void Renders(MapLayerType layer, ILayerRenderer renderer) => renderersByLayer[layer] = renderer;
        }
    }
}
