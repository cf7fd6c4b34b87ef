using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests.GameShared;
using Game.Tests.Turbine.Unity;
using GameClient.MapGeneration;
using global::GameShared;
using global::GameShared.Map;
using global::GameShared.MapGeneration;
using ToolsShared.MapGeneration;
using Turbine.DependencyInjection;
using Turbine.Threading.Tasks;
using UnityEngine;
using Xunit;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The editor tool's map generation: the generator's own entry builds the inputs from the
    /// tool's input components, generates the terrain with ToolsShared.MapGeneration on a worker thread, and
    /// SaveMap writes the chunks and the layer metadata under Assets/SharedData.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class MapGeneratorToolTests : IDisposable
    {
        /// <summary>
        /// Saved so Dispose can restore the process-wide current directory that other tests resolve
        /// relative paths against.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Unique per test instance (a GUID without dashes), so repeated runs never share files.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "mapgen-" + Guid.NewGuid().ToString("N"));

        public MapGeneratorToolTests()
        {
            // Shutdown, one frame, then Initialize, so each test runs on a host that was stopped
            // and started again rather than one left over from an earlier test.
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            MonoBehaviourHost.Initialize();
            // The Unity project's folders the generated static data goes to.
            Directory.CreateDirectory(Path.Combine(work, "Assets/SharedData/Combat/MapGeneration/Terrain"));
            Directory.CreateDirectory(Path.Combine(work, "Assets/SharedData/MapLayerMetadata"));
            // Set only after the folders exist, because the generator saves to relative paths that
            // must resolve under the work folder.
            Environment.CurrentDirectory = work;
        }

        public void Dispose()
        {
            // Restored first, so the temporary folder is no longer the current directory when it
            // is deleted.
            Environment.CurrentDirectory = previousDirectory;
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            // Only IOException is swallowed, so files still held open leave the folder behind in
            // the temp path; any other exception still fails the test.
            try { Directory.Delete(work, true); } catch (IOException) { }
        }

        [Fact]
        public void GenerateMakesTheTerrainOfTheBiomeTexture_AndSaveMapWritesIt()
        {
            // The four North terrain types the tile table offers; every generated tile is checked
            // against this set.
            var north = new[] { TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass_Thick, TerrainType.North_Terrace1_Forest_Light, TerrainType.North_Terrace2_Forest_Dark };
            using (var staticData = new Support.StaticDataContext())
            {
                staticData.Provider.InjectStaticDataTable(Support.TerrainTiles(north));
                var selectors = new TileSelectorTable();
                // A one-sheet import: a header row and one data row pairing the North biome with
                // BasicSelector, with errors gathered under the "TileSelectors" root.
                selectors.ImportWorksheets(null, new Dictionary<string, string[,]> { { "Main", Support.Sheet(
                    new[] { "Name", "Biome", "Selector" }, new[] { "north", "North", "BasicSelector" }) } }, ErrorCollector.CreateRoot("TileSelectors"));
                staticData.Provider.InjectStaticDataTable(selectors);
                // A frame-driven scheduler, disposed at the end, so work queued back to the Unity
                // thread runs only when the test steps frames.
                using (var scheduler = new UnityTaskScheduler())
                using (new Support.ServicesContext(s => s.AddSingleton<IUnityTaskScheduler>(scheduler).AddTileSelectorService()))
                {
                    // The tool's scene: a 12 x 9 biome texture all of the North's colour, its
                    // settings components, the inputs' initializer and the generator.
                    var tool = new GameObject("MapGeneration");
                    // Kept inactive while components are added and wired, so their startup runs at
                    // SetActive(true) with every serialized reference already in place.
                    tool.SetActive(false);
                    var texture = new Texture2D(12, 9);
                    // 108 green pixels; green is the second colour in m_colorList, which pairs by
                    // index with Biome.North in m_biomeList, so the whole map is North.
                    texture.SetPixels(Enumerable.Repeat(Color.green, 12 * 9).ToArray());
                    var biomes = tool.AddComponent<BiomeMapInputComponent>();
                    Serialized(biomes, "m_colorList", new[] { Color.blue, Color.green });
                    Serialized(biomes, "m_biomeList", new[] { Biome.Dorne, Biome.North });
                    Serialized(biomes, "m_biomeTexture", texture);
                    var terrain = tool.AddComponent<TerrainSettingsInputComponent>();
                    // 8 x 8 chunks over a 12 x 9 map give two chunks across (x 0-7 and 8-11) and
                    // two down (y 0-7 and 8), which is why four chunk files are awaited below.
                    terrain.ChunkSize = new MapCoord(8, 8);
                    var inputs = tool.AddComponent<CombatMapGenerationInitializer>();
                    Serialized(inputs, "m_biomeMapInput", biomes);
                    Serialized(inputs, "m_terrainSettingsInput", terrain);
                    Serialized(inputs, "m_decoSettingsInput", tool.AddComponent<DecoSettingsInputComponent>());
                    var generator = tool.AddComponent<CombatMapGenerator>();
                    Serialized(generator, "m_inputSource", inputs);
                    tool.SetActive(true);
                    bool loaded = false, generated = false;
                    // Registered before the first frame, so neither event can fire before it is
                    // observed.
                    generator.RegisterForLoadCompleteEvent(() => loaded = true);
                    generator.RegisterOnMapGenerated(() => generated = true);
                    UnityPlayerLoop.RunFrame();

                    // Called before waiting on the load; the empty work folder holds no earlier
                    // layers in any case.
                    generator.IgnorePreviousLayers();
                    RunFramesUntil(() => loaded);
                    generator.GenerateMap();
                    // Generation runs on a worker thread; stepping frames lets its completion
                    // reach the Unity thread and set the flag.
                    RunFramesUntil(() => generated);

                    var map = generator.GetGeneratedMap();
                    Assert.Equal(new[] { MapLayerType.Terrain }, map.GetLayerTypes());
                    var generatedTerrain = (ITerrain)map.GetLayer(MapLayerType.Terrain);
                    for (int y = 0; y < 9; y++)
                        for (int x = 0; x < 12; x++)
                            Assert.Contains(generatedTerrain.GetTerrain(new MapCoord(x, y)), north);

                    generator.SaveMap();
                    string chunks = "Assets/SharedData/Combat/MapGeneration/Terrain/";
                    string metadata = "Assets/SharedData/MapLayerMetadata/Terrain_metadata.json";
                    // Saving also finishes asynchronously; the wait ends only once the metadata
                    // file exists and all four chunk files are present.
                    RunFramesUntil(() => File.Exists(metadata) && Directory.GetFiles(chunks).Length == 4);
                    // Two chunks wide and two tall: 16 bytes of bounds and 2 bytes a tile.
                    Assert.Equal(16 + 2 * 8 * 8, new FileInfo(chunks + "terrain0-0.bytes").Length);
                    Assert.Contains("\"Terrain\"", File.ReadAllText(metadata));
                }
            }
        }

        /// <summary>
        /// Steps frames with a 5 ms sleep between them so worker threads can progress, and fails
        /// with "timed out" after 30 seconds instead of hanging.
        /// </summary>
        private static void RunFramesUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                UnityPlayerLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Writes a private instance field by name, as Unity's serializer would from the scene; a
        /// misspelt name makes GetField return null and the SetValue call throw.
        /// </summary>
        private static void Serialized(object component, string field, object value)
        {
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }
    }
}
