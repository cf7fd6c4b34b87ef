/*
 * Keeps a layer's map objects in one in-memory R*-tree during generation and writes it out as
 * static data. Adding, removing, updating and area queries each lock on the tree instance, so
 * these calls do not interleave on it. The deferred queries wrap the same locked search in
 * Deferred.Start. WriteStaticData first rebuilds and writes the layer metadata from the subclass's
 * file and tree settings. It then converts a copy of the tree into a hierarchical tree that splits
 * it into subtrees and passes the result to the writer.
 */
using System.Collections.Generic;
using GameShared.Map;
using Turbine.Threading.Deferrable;

namespace GameShared.MapGeneration
{
    public abstract class GeneratedRStarTreeLayer : IGeneratedMapLayer, IMapLayer
    {
        /// <summary>
        /// Replaced by every Init call, so anything added before a later Init is lost.
        /// </summary>
        private RStarTree<IMapObject> tree;

        /// <summary>
        /// Null until the first WriteStaticData calls RebuildMetadata; subclasses read it for their
        /// ID atlas and serializer.
        /// </summary>
        protected RStarLayerMetadata metadata;

        private IStaticDataWriter<MapLayerMetadata> metadataSerializer;
        private IStringIDTranslator<long> idTranslator;
        private IStaticDataWriter<WritableHierarchicalRStarTree<IMapObject>> staticDataWriter;

        protected abstract MapLayerType LayerType { get; }
        protected abstract int MaxSerializedTreeHeight { get; set; }
        protected abstract string FilePath { get; set; }
        protected abstract string FilePrefix { get; set; }
        protected abstract string FileSuffix { get; set; }
        protected abstract string RootFilename { get; set; }
        protected abstract int MaxSubTreesToLoad { get; set; }
        protected abstract int SubTreesToUnloadAtATime { get; set; }

        protected abstract ISerializer<RStarTree<HierarchicalRStarLeaf>> ConstructSerializer();

        /// <summary>
        /// Reads the tree's bounds without taking the lock.
        /// </summary>
        public MapRect Extents { get { return tree.Extents; } }


        public GeneratedRStarTreeLayer(IStaticDataWriter<WritableHierarchicalRStarTree<IMapObject>> serializer, 
            IStaticDataWriter<MapLayerMetadata> metadataSerializer)
        {
            staticDataWriter = serializer;
            this.metadataSerializer = metadataSerializer;
            // Init is virtual and runs here, before the subclass constructor body, so an override
            // would see subclass fields still unset.
            Init();
        }

        protected virtual void Init()
        {
            tree = new RStarTree<IMapObject>();
        }

        protected virtual void RebuildMetadata()
        {
            // Stores only the upper corner of the tree's bounds at this moment, so objects added
            // later are not reflected until the next rebuild.
            metadata = new RStarLayerMetadata(LayerType, Extents.Max, 
                FilePath, FilePrefix, FileSuffix, RootFilename, MaxSubTreesToLoad, SubTreesToUnloadAtATime, 
                MaxSerializedTreeHeight);
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred(MapCoord coord, IList<IMapObject> listToFill = null)
        {
            // A rectangle only float.Epsilon wide and high at the coordinate turns the area search
            // into a point query.
            var rect = new MapRect(coord, float.Epsilon, float.Epsilon);
            return Deferred.Start(() => GetLoadedObjectsInArea(rect, listToFill));
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, IList<IMapObject> listToFill = null)
        {
            return Deferred.Start(() => GetLoadedObjectsInArea(rect, listToFill));
        }

        public IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect rect, IList<IMapObject> listToFill = null)
        {
            lock (tree)
            {
                return tree.FindItemsInArea(rect, listToFill);
            }
        }

        /// Currently, we write the whole 'tree' to a file on demand, so 
        /// there's no reason to provide this functionality.
        public IPromise LoadDeferred(MapRect rect)
        {
            return Promise.Success;
        }

        public void AddObject(IMapObject mapObject)
        {
            lock (tree)
            {
                tree.Add(mapObject);
            }
        }

        public void RemoveObject(IMapObject mapObject)
        {
            lock (tree)
            {
                tree.Remove(mapObject);
            }
        }

        public void UpdateObject(IMapObject mapObject)
        {
            lock (tree)
            {
                tree.Update(mapObject);
            }
        }
        
        

        public void WriteStaticData()
        {
            RebuildMetadata();
            metadataSerializer.WriteStaticData(metadata);

            var idTranslator = new AssetNameIDTranslator(FilePrefix);

            var cachedPool = new FullyPreloadedCache<long, RStarTree<HierarchicalRStarLeaf>>();
            var serializer = ConstructSerializer();
            var writableSubTreePool = new IDMappedObjectPool<long, RStarTree<HierarchicalRStarLeaf>>(cachedPool, idTranslator, serializer);
            // Given a new RStarTree built from the layer's tree rather than the live tree, because
            // the hierarchical constructor replaces leaves and detaches branches of the tree it
            // receives.
            var hierarchialTree = new WritableHierarchicalRStarTree<IMapObject>(new RStarTree<IMapObject>(tree), MaxSerializedTreeHeight, staticDataWriter, writableSubTreePool);
            hierarchialTree.WriteStaticData();            
        }

    }

}
