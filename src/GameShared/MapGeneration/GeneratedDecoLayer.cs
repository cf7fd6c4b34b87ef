/*
 * Configures the generic R*-tree layer for deco objects, taking file naming, tree height and
 * subtree load limits from the deco layer settings in the map generation inputs. When static data
 * is written, the rebuilt metadata's ID atlas is filled from the deco object metadata table. The
 * tree serializer is then built around that same atlas, so IDs written with the trees match the
 * metadata.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public class GeneratedDecoLayer : GeneratedRStarTreeLayer
    {

        protected override MapLayerType LayerType { get { return MapLayerType.Deco; } }
        protected override string FilePath { get; set; }
        protected override string FilePrefix { get; set; }
        protected override string FileSuffix { get; set; }
        protected override int MaxSerializedTreeHeight { get; set; }
        protected override string RootFilename { get; set; }
        protected override int MaxSubTreesToLoad { get; set; }
        protected override int SubTreesToUnloadAtATime { get; set; }

        public IDataIDAtlas<byte> IDAtlas { get { return metadata.IDAtlas; } }

        public GeneratedDecoLayer(IMapGenerationInputs inputs, IStaticDataWriter<WritableHierarchicalRStarTree<IMapObject>> serializer,
            IStaticDataWriter<MapLayerMetadata> metadataSerializer)
            : base(serializer, metadataSerializer)
        {
            IDecoLayerMapGenSettings settings = inputs.Settings.GetLayerSettings<IDecoLayerMapGenSettings>();

            FilePath = settings.Filepath;
            FilePrefix = settings.FilenamePrefix;
            FileSuffix = settings.FileExtension;
            MaxSerializedTreeHeight = settings.MaxTreeHeight;
            RootFilename = settings.RootFilename;
            MaxSubTreesToLoad = settings.MaxSubTreesToLoad;
            SubTreesToUnloadAtATime = settings.SubTreesToUnloadAtATime;
            // The base constructor already ran Init; this second call replaces the tree with a new
            // empty one after the settings are copied.
            Init();
        }

        protected override void RebuildMetadata()
        {
            base.RebuildMetadata();

            var decoTable = StaticDataProvider.Get<DecoObjectMetadataTable>();
            // Must follow base.RebuildMetadata, which replaces metadata with a new object; filling
            // the atlas earlier would fill one that is then discarded.
            decoTable.AddAllToIDAtlas<byte>(metadata.IDAtlas);
        }
                
        protected override ISerializer<RStarTree<HierarchicalRStarLeaf>> ConstructSerializer()
        {
            // Reads metadata, so it needs RebuildMetadata to have run first; WriteStaticData does
            // that before calling here.
            return new DirectAtlasDecoTreeBinarySerializer(this.metadata.IDAtlas);
        }
    }
}
