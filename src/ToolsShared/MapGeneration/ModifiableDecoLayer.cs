/*
 * Keeps a writable in-memory copy of a deco layer whose settings all come from the layer metadata
 * passed in at construction. The constructor builds a read-only DecoMapLayer from the same
 * parameters and starts copying every object in its extents into this layer. loadingPromise
 * completes once that copy is done. DeferredAdd and DeferredRemove chain on that promise, so their
 * edits are applied only after the loaded objects are in place. The deco object IDs from the
 * static metadata table are added to the metadata's ID atlas at construction and after each
 * metadata rebuild, and the serializer encodes IDs through that atlas.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Represents an in-memory deco layer that can safely be written to while reading.
    /// Additionally handles writing changes to disk. 
    /// </summary>
    public class ModifiableDecoLayer : GeneratedRStarTreeLayer, IModifiableMapLayer
    {
        protected override MapLayerType LayerType => MapLayerType.Deco;

        /// <summary>
        /// Each layer setting reads directly from metadata. The setters throw
        /// NotSupportedException, so these values can change only through the metadata.
        /// </summary>
        protected override int MaxSerializedTreeHeight
        {
            get { return metadata.MaxSerializedTreeHeight; }
            set { throw new NotSupportedException(); }
        }

        protected override string FilePath
        {
            get { return metadata.LayerFilepath; }
            set { throw new NotSupportedException(); }
        }

        protected override string FilePrefix
        {
            get { return metadata.ChunkFilenamePrefix; }
            set { throw new NotSupportedException(); }
        }

        protected override string FileSuffix
        {
            get { return metadata.ChunkFilenameExtension; }
            set { throw new NotSupportedException(); }
        }

        protected override string RootFilename
        {
            get { return metadata.RootFilename; }
            set { throw new NotSupportedException(); }
        }

        protected override int MaxSubTreesToLoad
        {
            get { return metadata.MaxSubTreesToLoad; }
            set { throw new NotSupportedException(); }
        }

        protected override int SubTreesToUnloadAtATime
        {
            get { return metadata.SubTreesToUnloadAtATime; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Completes after every object from the read-only layer has been added. DeferredAdd and
        /// DeferredRemove wait on it.
        /// </summary>
        private IPromise loadingPromise;

        public ModifiableDecoLayer(ConstructionParams constructionParams) : base(constructionParams.serializer, constructionParams.metadataSerializer)
        {
            metadata = constructionParams.metadata;
            // Adds the IDs before any serialization can need them, because ConstructSerializer
            // encodes object IDs through this same atlas.
            UpdateMetadataIDs();

            GameShared.Map.DecoMapLayer.ConstructionParams decoParams = new GameShared.Map.DecoMapLayer.ConstructionParams()
            {
                subtreePool = constructionParams.subtreePool, 
                deserializer = constructionParams.deserializer,
                fileLocator = constructionParams.fileLocator,
                metadata = constructionParams.metadata,
                scheduler = constructionParams.scheduler
            };

            DecoMapLayer decoLayerToRead = new DecoMapLayer(decoParams);
            // Loading is started here and not awaited, so the constructor returns before the
            // objects are in the tree.
            loadingPromise = InitDecoTree(decoLayerToRead);
        }

        private IPromise InitDecoTree(DecoMapLayer decoLayerToRead)
        {
            return decoLayerToRead.GetObjectsInAreaDeferred(decoLayerToRead.Extents).Then(AddAll);
        }

        /// <summary>
        /// Adds objects one at a time with AddObject. It is also the continuation that fills this
        /// layer from the read-only copy.
        /// </summary>
        public void AddAll(IEnumerable<IMapObject> objects)
        {
            foreach (IMapObject obj in objects)
            {
                AddObject(obj);
            }
        }

        /// <summary>
        /// An add requested before loading ends is queued and runs after the full load.
        /// DeferredRemove works the same way, so an early remove can still find objects that came
        /// from the loaded layer.
        /// </summary>
        public IPromise DeferredAdd(IMapObject obj)
        {
            return loadingPromise.Then(() => AddObject(obj));
        }

        public IPromise DeferredRemove(IMapObject obj)
        {
            return loadingPromise.Then(() => RemoveObject(obj));
        }

        /// <summary>
        /// Re-adds the deco IDs after the base rebuild, so the atlas used by ConstructSerializer
        /// still holds every deco object ID.
        /// </summary>
        protected override void RebuildMetadata()
        {
            base.RebuildMetadata();
            UpdateMetadataIDs();
        }

        private void UpdateMetadataIDs()
        {
            DecoObjectMetadataTable metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();
            metadataTable.AddAllToIDAtlas(metadata.IDAtlas);
        }

        protected override ISerializer<RStarTree<HierarchicalRStarLeaf>> ConstructSerializer()
        {
            return new DirectAtlasDecoTreeBinarySerializer(metadata.IDAtlas);
        }

        /// <summary>
        /// subtreePool, deserializer, fileLocator and scheduler go only to the read-only layer, and
        /// serializer and metadataSerializer go only to the base class. metadata is used by both.
        /// </summary>
        public struct ConstructionParams
        {
            public IDeferredObjectCache<long, RStarTree<HierarchicalRStarLeaf>> subtreePool;

            public IDeserializer<RStarTree<HierarchicalRStarLeaf>> deserializer;
            public IFileInputLocator fileLocator;
            public RStarLayerMetadata metadata;
            public ITaskScheduler scheduler;
            public IStaticDataWriter<WritableHierarchicalRStarTree<IMapObject>> serializer;
            public IStaticDataWriter<MapLayerMetadata> metadataSerializer;
        }
    }
}
