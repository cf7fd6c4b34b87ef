/*
 * Builds and owns the full set of map layers, keyed by MapLayerType, and lets callers fetch them
 * by type. The constructor creates eleven layers. Terrain, decoration and persistent points of
 * interest are loaded from layer metadata. The other eight are dynamic: marches plus seven
 * MapNodeLayer kinds, all fed from shared caches. The terrain layer is created first because every
 * dynamic layer is sized from Extents, which reads the terrain layer. Dispose passes disposal on
 * to every layer that implements IDisposable, which for the dynamic layers removes their cache
 * event subscriptions.
 */
using Turbine.Logging;
using GameShared.Map;
using System;
using System.Collections.Generic;

namespace GameClient.Map
{
    public class LayeredMap : ILayeredMap, IDisposable
    {
        /// <summary>
        /// One layer per type; Dictionary.Add in the Create methods throws if a type were added
        /// twice.
        /// </summary>
        private Dictionary<MapLayerType, IMapLayer> m_layers = new Dictionary<MapLayerType, IMapLayer>();

        public LayeredMap()
        {
            InitLayers();
        }

        public MapRect Extents
        {
            // Throws KeyNotFoundException until the terrain layer has been added, so any use of
            // Extents must follow CreateTerrainLayer.
            get { return m_layers[MapLayerType.Terrain].Extents; }
        }

        private void InitLayers()
        {
            CreateTerrainLayer();
            CreateDecoLayer();
            CreatePoiLayer();

            //
            // Dynamic layer
            //
            MarchMapLayer marchLayer = new MarchMapLayer(Extents);
            // From here on, each layer is given the terrain extents as its bounds.
            m_layers.Add(MapLayerType.DynamicMarches, marchLayer);

            MapNodeLayer otherPlayersLayer = new MapNodeLayer(Extents, MapLayerType.OtherPlayers);
            m_layers.Add(MapLayerType.OtherPlayers, otherPlayersLayer);

            MapNodeLayer campLayer = new MapNodeLayer(Extents, MapLayerType.Camp);
            m_layers.Add(MapLayerType.Camp, campLayer);

            MapNodeLayer npcLayer = new MapNodeLayer(Extents, MapLayerType.NormalNpcs);
            m_layers.Add(MapLayerType.NormalNpcs, npcLayer);

            MapNodeLayer bossLayer = new MapNodeLayer(Extents, MapLayerType.BossNpcs);
            m_layers.Add(MapLayerType.BossNpcs, bossLayer);

            MapNodeLayer resourceLayer = new MapNodeLayer(Extents, MapLayerType.ResourceNodes);
            m_layers.Add(MapLayerType.ResourceNodes, resourceLayer);

            MapNodeLayer artifactLayer = new MapNodeLayer(Extents, MapLayerType.Artifacts);
            m_layers.Add(MapLayerType.Artifacts, artifactLayer);

            MapNodeLayer unknownLayer = new MapNodeLayer(Extents, MapLayerType.Unknown);
            m_layers.Add(MapLayerType.Unknown, unknownLayer);
        }

        public IMapLayer GetLayer(MapLayerType type)
        {
            IMapLayer layer;
            // Unlike TryGetLayer, an unknown type is an error here and raises KeyNotFoundException
            // naming the type.
            if (!m_layers.TryGetValue(type, out layer))
            {
                throw new KeyNotFoundException("Map Layer with type " + type.ToString() + " does not exist!");
            }
            return layer;
        }

        public bool TryGetLayer(MapLayerType type, out IMapLayer layer)
        {
            return m_layers.TryGetValue(type, out layer);
        }

        public IEnumerable<MapLayerType> GetLayerTypes()
        {
            // The dictionary's live key collection is returned, not a copy.
            return m_layers.Keys;
        }

        private void CreateTerrainLayer()
        {
            // Terrain chunks are located by two translators: one turns a map coordinate into a
            // chunk file name from the metadata's chunk size and filename prefix, the other into
            // an asset bundle ID. Loading and deserialising run on the thread pool scheduler.
            ByteAtlasMapLayerMetadata metadata = MapUtils.LoadLayerMetadata<ByteAtlasMapLayerMetadata>(MapLayerType.Terrain);
            IStringIDTranslator<MapCoord> nameTranslator = new MapCoordToChunkNameTranslator(metadata.ChunkSize, metadata.ChunkFilenamePrefix);
            IStringIDTranslator<MapCoord> bundleTranslator = new MapCoordToTerrainBundleIDTranslator();
            TerrainChunkDeserializer chunkDeserializer = new TerrainChunkDeserializer();
            TerrainChunkCache cache = new TerrainChunkCache(nameTranslator, bundleTranslator, chunkDeserializer, Turbine.Threading.Tasks.ThreadPoolTaskScheduler.Instance);
            TerrainMapLayer layer = new TerrainMapLayer(metadata, Turbine.Threading.Tasks.ThreadPoolTaskScheduler.Instance, cache);
            m_layers.Add(MapLayerType.Terrain, layer);
        }

        private void CreateDecoLayer()
        {
            RStarLayerMetadata metadata = MapUtils.LoadLayerMetadata<RStarLayerMetadata>(MapLayerType.Deco_Persistent);

            // Decoration subtrees are keyed by Int64 and held in a fixed-size LRU cache. At most
            // MaxSubTreesToLoad are kept, and SubTreesToUnloadAtATime are dropped together when
            // room is needed.
            AssetNameIDTranslator subtreeNameTranslator = new AssetNameIDTranslator(metadata.ChunkFilenamePrefix);
            DecoSubtreeToBundleIDTranslator subtreeBundleTranslator = new DecoSubtreeToBundleIDTranslator();
            MetadataAtlasDecoTreeBinaryDeserializer deserializer = new MetadataAtlasDecoTreeBinaryDeserializer();

            DecoMapLayer.ConstructionParams constructionParams = new DecoMapLayer.ConstructionParams()
            {
                scheduler = Turbine.Threading.Tasks.ThreadPoolTaskScheduler.Instance,
                metadata = metadata,

                subtreePool = new FixedSizeLRUTextAssetCache<Int64, RStarTree<HierarchicalRStarLeaf>>(subtreeNameTranslator, subtreeBundleTranslator, deserializer, metadata.MaxSubTreesToLoad, metadata.SubTreesToUnloadAtATime, Turbine.Threading.Tasks.ThreadPoolTaskScheduler.Instance),
                deserializer = deserializer,

                fileLocator = new AssetBundleFileLocator()
            };

            DecoMapLayer decoLayer = new DecoMapLayer(constructionParams);
            m_layers.Add(MapLayerType.Deco_Persistent, decoLayer);
        }

        private void CreatePoiLayer()
        {
            MapLayerMetadata metadata = MapUtils.LoadLayerMetadata<MapLayerMetadata>(MapLayerType.Poi_Persistent);

            // The POI layer reads its RStarTree from compact JSON found through asset bundles,
            // with work scheduled on the thread pool.
            DynamicPoiLayer layer = new DynamicPoiLayer(metadata, new AssetBundleFileLocator(), new CompactJsonDeserializer<RStarTree<IMapObject>>(), Turbine.Threading.Tasks.ThreadPoolTaskScheduler.Instance);
            m_layers.Add(MapLayerType.Poi_Persistent, layer);
        }

        public void Dispose()
        {
            foreach(IMapLayer layer in m_layers.Values)
            {
                // Layers that are not IDisposable are skipped, and the dictionary itself is left
                // as it is.
                if(layer is IDisposable)
                {
                    ((IDisposable)layer).Dispose();
                }
            }
        }
    }
}
