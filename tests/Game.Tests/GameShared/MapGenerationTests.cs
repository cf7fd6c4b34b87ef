/*
 * Generates the terrain layer of a small two-biome map through the layered generator, and checks
 * that a seed fixes the result and that every tile stays within its biome's height band. Generate
 * first installs the static data: a corner-to-tile table over eight terrain types and a tile
 * selector table with one BasicSelector per biome. It then installs a service provider with the
 * tile selector service, and only then runs the generator with an Inputs object that also serves
 * as the settings. Both installations are undone on leaving their using blocks, so every call
 * starts again from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using ToolsShared.MapGeneration;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Xunit;

namespace Game.Tests.GameShared
{
    [Collection(GameSharedCollection.Name)]
    public class MapGenerationTests
    {
        /// <summary>
        /// Taken together with Height, the map has 16 x 10 = 160 cells, and one chunk of ChunkSize
        /// covers an 8 x 8 block.
        /// </summary>
        private const int Width = 16;
        private const int Height = 10;

        /// <summary>
        /// North on the left half, Dorne on the right.
        /// </summary>
        private static DenseArrayBiomeMap Biomes()
        {
            // Cells are added row by row, y outer and x inner, which is the order the dense map
            // expects for its width and height.
            var data = new List<Biome>();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    data.Add(x < Width / 2 ? Biome.North : Biome.Dorne);
            return new DenseArrayBiomeMap(Width, Height, data);
        }

        /// <summary>
        /// Generates the terrain layer the way the map tools do: static data and the tile selector
        /// service in place, then the layered generator with the terrain generator.
        /// </summary>
        private static TerrainType[,] Generate(int seed, out IBiomeMap biomes, out List<SerializableTerrainTile> tiles)
        {
            // This swaps in a test static data provider and a new DataID service. Dispose puts
            // back the previous locator, so tables injected here never leak into other tests.
            using (var staticData = new Support.StaticDataContext())
            {
                // With eight types, TerrainTiles writes 8^4 = 4096 rows, so every corner mix the
                // generator can produce has a tile.
                staticData.Provider.InjectStaticDataTable(Support.TerrainTiles(
                    TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass_Thick, TerrainType.North_Terrace1_Forest_Light, TerrainType.North_Terrace2_Forest_Dark,
                    TerrainType.Dorne_Flat_Grass, TerrainType.Dorne_Flat_Sand, TerrainType.Dorne_Terrace1_Mountain_Clay, TerrainType.Dorne_Terrace2_Mountain_Rock));
                var selectors = new TileSelectorTable();
                var ec = ErrorCollector.CreateRoot("TileSelectors");
                selectors.ImportWorksheets(null, new Dictionary<string, string[,]> { { "Main", Support.Sheet(
                    new[] { "Name", "Biome", "Selector" },
                    new[] { "north", "North", "BasicSelector" },
                    new[] { "dorne", "Dorne", "BasicSelector" }) } }, ec);
                // Import errors are only collected during the import. Throwing them here makes a
                // bad sheet fail at this point instead of somewhere inside generation.
                ec.ThrowErrors();
                staticData.Provider.InjectStaticDataTable(selectors);

                // The service provider is built while the static data above is installed, and it
                // is removed before that data is.
                using (new Support.ServicesContext(s => s.AddTileSelectorService()))
                {
                    var inputs = new Inputs(seed, Biomes());
                    var generator = new LayeredMapGenerator(new List<IMapLayerGenerator> { new TerrainMapLayerGenerator(null, null) });
                    // No layers are preloaded, so the terrain layer has to come from the
                    // generator.
                    generator.InitMapWithPreloadedLayers(new Dictionary<MapLayerType, IGeneratedMapLayer>());
                    var terrain = generator.GenerateMap(inputs).GetLayer(MapLayerType.Terrain);

                    // Indexed [x, y], which matches the loops in the tests.
                    var result = new TerrainType[Width, Height];
                    tiles = new List<SerializableTerrainTile>();
                    for (int y = 0; y < Height; y++)
                        for (int x = 0; x < Width; x++)
                        {
                            result[x, y] = ((ITerrain)terrain).GetTerrain(new MapCoord(x, y));
                            // Each cell's tile objects are waited for for up to ten seconds. Cast
                            // throws if any of them is not a SerializableTerrainTile.
                            tiles.AddRange(terrain.GetObjectsAtDeferred(new MapCoord(x, y)).GetResult(TimeSpan.FromSeconds(10)).Cast<SerializableTerrainTile>());
                        }
                    biomes = inputs.GetBiomeMap();
                    return result;
                }
            }
        }

        [Fact]
        public void SameSeedAndSettingsGiveTheSameMap()
        {
            // Seed 7 runs twice and seed 8 once; each run rebuilds all of its static data and
            // services.
            var first = Generate(7, out _, out var tiles);
            var again = Generate(7, out _, out _);
            var other = Generate(8, out _, out _);

            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
            // Together the cells yield exactly as many tiles as there are cells, 160, and each
            // tile has a valid type ID.
            Assert.Equal(Width * Height, tiles.Count);
            Assert.All(tiles, tile => Assert.True(tile.TypeID.IsValid()));
        }

        [Fact]
        public void TerrainStaysInItsBiomeAndBiomeEdgesAreFlat()
        {
            var terrain = Generate(11, out var biomes, out _);

            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    var coord = new MapCoord(x, y);
                    // Subtracting the biome's flat offset from the enum value gives the height
                    // level, where 0 is the biome's flat type. The level must stay below
                    // MAX_TERRAIN_HEIGHT.
                    int flat = MapGenerationUtils.GetBiomeTerrainHeightOffset(biomes, coord);
                    int level = (int)terrain[x, y] - flat;
                    Assert.InRange(level, 0, MapGenerationUtils.MAX_TERRAIN_HEIGHT - 1);
                    // Where a cell lies on a biome edge, its level must be 0, so the terrain there
                    // is exactly the flat type.
                    if (MapGenerationUtils.IsBiomeEdge(biomes, coord))
                        Assert.Equal((TerrainType)flat, terrain[x, y]);
                }
        }

        /// <summary>
        /// One object serves as the generation inputs and, through Settings, as the generation
        /// settings as well.
        /// </summary>
        private class Inputs : IMapGenerationInputs, IMapGenerationSettings
        {
            private readonly IBiomeMap biomes;

            public Inputs(int seed, IBiomeMap biomes)
            {
                Seed = seed;
                this.biomes = biomes;
                // The random generator is seeded with Seed, so a run depends only on the seed and
                // the biome map.
                RandomGenerator = new Random(seed);
            }

            public int Seed { get; }
            public IMapGenerationSettings Settings => this;
            public IGeneratedMap GeneratedMap { get; set; }
            public Random RandomGenerator { get; }
            public IBiomeMap GetBiomeMap() => biomes;
            /// <summary>
            /// Log messages are discarded.
            /// </summary>
            public void LogInfo(string message) { }
            public ITaskScheduler GetTaskScheduler() => ImmediateTaskScheduler.Instance;

            public T GetLayerSettings<T>() where T : class, IMapLayerGenerationSettings
            {
                // A new TerrainSettings is returned for every request. For a T that
                // TerrainSettings does not implement, the as cast gives null.
                return new TerrainSettings() as T;
            }
        }

        /// <summary>
        /// Terrain settings as a map designer fills them in: rough noise, enough passes for the
        /// optimiser to settle, no violation accepted.
        /// </summary>
        private class TerrainSettings : ITerrainLayerMapGenSettings
        {
            public string Filepath => "Terrain";
            public string ChunkFilenamePrefix => "terrain_";
            public string ChunkFilenameExtension => ".bytes";
            /// <summary>
            /// With 8 x 8 chunks, the 16 x 10 map covers 2 x 2 chunks, and the lower row of chunks
            /// is only partly filled.
            /// </summary>
            public MapCoord ChunkSize => new MapCoord(8, 8);
            public bool UseSimplexNoise => true;
            public float AverageTerrainTypeRadius => 1.5f;
            public float TerrainEdgeTypesMultiplier => 1.5f;
            public int NumNoiseOctaves => 3;
            public float NoiseLacunarity => 2f;
            public float NoisePersistence => 0.5f;
            public int MaxOptimizationIterations => 500;
            public float InitialOptimizationStepSize => 0.1f;
            public float MinCostChangeComparedToInitial => 0.1f;
            public float MaxCostChangeComparedToInitial => 10f;
            public float DesiredPercentCostChange => 0.05f;
            public float OptimizationStepSizeIncrease => 0.1f;
            public float OptimizationStepSizeDecrease => 0.5f;
            /// <summary>
            /// Zero means no constraint violation is accepted after optimisation.
            /// </summary>
            public float MaxAcceptableConstraintViolation => 0f;
        }
    }
}
