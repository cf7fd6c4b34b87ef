/*
 * Checks that an R*-tree of map objects returns exactly the brute-force set of objects meeting a
 * rectangle. This holds after adding, after a compact JSON round trip, and after removal. It also
 * holds when the tree is split into root and subtree files written through a byte atlas and read
 * back. A further test shows that a search needing a subtree that is no longer cached fails. Each
 * test first registers an RStarTreeConfig, because tree nodes read their limits from it. Results
 * are compared as sorted type-ID and extents keys, so the order of the results does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.DependencyInjection;
using Turbine.Threading.Deferrable;
using Xunit;

namespace Game.Tests.GameShared
{
    [Collection(GameSharedCollection.Name)]
    public class MapTreeTests
    {
        /// <summary>
        /// The three types are spread over the grid by (x + y) % 3, so neighbouring decos differ in
        /// type.
        /// </summary>
        private static readonly DataID[] DecoTypes = { DataID.GetOrCreate("tree"), DataID.GetOrCreate("rock"), DataID.GetOrCreate("bush") };

        /// <summary>
        /// The expected results come from brute force on every deco, so each query is checked
        /// whatever it covers, including areas off the grid.
        /// </summary>
        private static readonly MapRect[] Queries =
        {
            new MapRect(10.5f, 4.5f, 7f, 9f),
            new MapRect(-5f, -5f, 6f, 6f),
            new MapRect(40f, 40f, 3f, 3f),
        };

        /// <summary>
        /// A 20 x 20 grid of 1 x 1 decos two tiles apart, deep enough for several tree levels.
        /// </summary>
        private static List<DecoObject> Decos()
        {
            var decos = new List<DecoObject>();
            for (int y = 0; y < 20; y++)
                for (int x = 0; x < 20; x++)
                    decos.Add(new DecoObject(DecoTypes[(x + y) % DecoTypes.Length], new MapRect(x * 2, y * 2, 1, 1)));
            return decos;
        }

        /// <summary>
        /// Tree nodes read their size limits from the registered RStarTreeConfig, as the game
        /// registers it.
        /// </summary>
        private static IDisposable TreeConfig()
        {
            // Registers a fresh config singleton. Disposing the context restores the previous
            // service locator.
            return new Support.ServicesContext(s => s.AddSingleton(new RStarTreeConfig()));
        }

        private static IEnumerable<string> Keys(IEnumerable<IMapObject> objects)
        {
            // Objects are keyed by type ID and extents and sorted ordinally, so the comparison of
            // sequences ignores the order the tree returns them in. Duplicates still count.
            return objects.Select(o => o.TypeID.ID + "@" + o.Extents).OrderBy(k => k, StringComparer.Ordinal);
        }

        private static IEnumerable<string> Expected(IEnumerable<IMapObject> all, MapRect query)
        {
            // The reference answer: every object whose extents intersect the query, found without
            // the tree.
            return Keys(all.Where(o => o.Extents.Intersects(query)));
        }

        [Fact]
        public void TreeFindsExactlyTheObjectsInARectangle()
        {
            using (TreeConfig())
            {
                var decos = Decos();
                var tree = new RStarTree<IMapObject>();
                foreach (var deco in decos)
                    tree.Add(deco);

                // Count checks that every one of the 400 adds was kept.
                Assert.Equal(decos.Count, tree.Count);
                foreach (var query in Queries)
                    Assert.Equal(Expected(decos, query), Keys(tree.FindItemsInArea(query)));

                // A points-of-interest layer file holds the tree as compact JSON; objects are read
                // back with their type IDs looked up in the DataID service.
                using (new DataIDService())
                {
                    // The names are registered again in the fresh service so that the IDs read
                    // back from JSON resolve.
                    foreach (var type in DecoTypes)
                        DataID.GetOrCreate(type.Name);
                    var read = new CompactJsonDeserializer<RStarTree<IMapObject>>().Deserialize(new CompactJsonSerializer().Serialize(tree));
                    Assert.Equal(decos.Count, read.Count);
                    foreach (var query in Queries)
                        Assert.Equal(Expected(decos, query), Keys(read.FindItemsInArea(query)));
                }

                // Remove reports true for an object that is present. A search of that object's own
                // extents then no longer returns it.
                Assert.True(tree.Remove(decos[0]));
                Assert.DoesNotContain(decos[0], tree.FindItemsInArea(decos[0].Extents));
            }
        }

        [Fact]
        public void TreeSplitIntoWrittenSubTreesFindsTheSameObjectsAfterReadingBack()
        {
            using (TreeConfig())
            {
                var decos = Decos();
                var source = new RStarTree<IMapObject>();
                foreach (var deco in decos)
                    source.Add(deco);

                // The binary format stores each type as a byte through this atlas, so all three
                // types are registered before writing. The reader uses the same atlas.
                var atlas = new ByteToDataIDAtlas();
                foreach (var type in DecoTypes)
                    atlas.RegisterDataID(type);
                var serializer = new DirectAtlasDecoTreeBinarySerializer(atlas);
                var files = new MemoryFiles();
                // Subtrees are pooled by long ID, and the translator gives each one an asset name
                // with the "deco_" prefix. That prefix is how the written subtree files are found
                // again below.
                var pool = new IDMappedObjectPool<long, RStarTree<HierarchicalRStarLeaf>>(
                    new FullyPreloadedCache<long, RStarTree<HierarchicalRStarLeaf>>(), new AssetNameIDTranslator("deco_"), serializer);
                // The tree is built from a copy of the source tree. The writer sends the root to a
                // file named "root" and each subtree to its own file in MemoryFiles.
                var written = new WritableHierarchicalRStarTree<IMapObject>(new RStarTree<IMapObject>(source), 1,
                    new PerFileHierarchicalRStarTreeWriter<IMapObject>(files, "root", serializer), pool);

                written.WriteStaticData();

                var deserializer = new AtlasDeserializer(atlas);
                var subTrees = new FullyPreloadedCache<long, RStarTree<HierarchicalRStarLeaf>>();
                // Rebuilds the subtree cache from the written files, taking each key from the
                // number after "deco_".
                foreach (var file in files.Written.Where(f => f.Key.StartsWith("deco_")))
                    subTrees.Add(long.Parse(file.Key.Substring("deco_".Length)), deserializer.Deserialize(new MemoryStream(file.Value)));
                // More than one subtree file must exist, otherwise the split was never tested.
                Assert.True(subTrees.GetAllCachedEntries().Count() > 1);
                var loaded = new HierarchicalRStarTree<IMapObject>(subTrees, deserializer.Deserialize(new MemoryStream(files.Written["root"])));

                foreach (var query in Queries)
                {
                    var expected = Expected(decos, query);
                    // The tree that was written and the one read back from the files must both
                    // match brute force for every query.
                    Assert.Equal(expected, Keys(written.FindObjectsInAreaDeferred(query).GetResult(TimeSpan.FromSeconds(10))));
                    Assert.Equal(expected, Keys(loaded.FindObjectsInAreaDeferred(query).GetResult(TimeSpan.FromSeconds(10))));
                }
            }
        }

        [Fact]
        public void SearchThatNeedsAMissingSubTreeFails()
        {
            using (TreeConfig())
            {
                var decos = Decos();
                var source = new RStarTree<IMapObject>();
                foreach (var deco in decos)
                    source.Add(deco);
                var pool = new FullyPreloadedCache<long, RStarTree<HierarchicalRStarLeaf>>();
                // No writer or serializer is given, so only the pool's in-memory cache holds
                // subtrees.
                var written = new WritableHierarchicalRStarTree<IMapObject>(new RStarTree<IMapObject>(source), 1, null,
                    new IDMappedObjectPool<long, RStarTree<HierarchicalRStarLeaf>>(pool, new AssetNameIDTranslator("deco_"), null));

                // ToList snapshots the entries so the cache can be emptied while the loop goes
                // over them.
                foreach (var entry in pool.GetAllCachedEntries().ToList())
                    pool.Remove(entry.Key);

                var search = written.FindObjectsInAreaDeferred(Queries[0]);
                // The deferred search fails once it needs a subtree that is not cached. ThrowsAny
                // accepts any exception type.
                Assert.ThrowsAny<Exception>(() => search.GetResult(TimeSpan.FromSeconds(10)));
                // A search limited to loaded data returns nothing instead of failing.
                Assert.Empty(written.FindLoadedObjectsInArea(Queries[0]));
            }
        }

        /// <summary>
        /// Reads deco trees written with an atlas, as the map layers' binary files are read.
        /// </summary>
        private class AtlasDeserializer : DecoTreeBinaryDeserializer
        {
            public AtlasDeserializer(IDataIDAtlas<byte> atlas)
            {
                // Sets the atlas field that the base deserializer reads type IDs through.
                idAtlas = atlas;
            }
        }

        /// <summary>
        /// Keeps each written file in memory by name.
        /// </summary>
        private class MemoryFiles : IFileOutputLocator
        {
            /// <summary>
            /// Holds one stream per file name; asking for the same name again replaces the earlier
            /// stream.
            /// </summary>
            private readonly Dictionary<string, MemoryStream> streams = new Dictionary<string, MemoryStream>();

            /// <summary>
            /// Copies each stream's bytes with ToArray, which still works after the writer has
            /// closed the stream.
            /// </summary>
            public Dictionary<string, byte[]> Written => streams.ToDictionary(s => s.Key, s => s.Value.ToArray());

            public Stream GetOutputStream(string filename)
            {
                var stream = new MemoryStream();
                streams[filename] = stream;
                return stream;
            }

            public string GetFilePath(string filename) => filename;
        }
    }
}
