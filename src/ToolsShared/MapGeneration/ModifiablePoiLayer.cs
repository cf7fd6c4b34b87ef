/*
 * Extends the POI layer so objects can be added to and removed from its R*-tree through promises.
 * It also writes the layer metadata and the tree as static data.
 */
namespace ToolsShared.MapGeneration
{
    using System.Collections.Generic;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using GameShared;
    using GameShared.Map;
    using GameShared.MapGeneration;

    public class ModifiablePoiLayer : PoiMapLayer, IModifiableMapLayer, IGeneratedMapLayer
    {
        private IStaticDataWriter<RStarTree<IMapObject>> m_serializer;
        private IStaticDataWriter<GameShared.Map.MapLayerMetadata> m_metadataSerializer;

        public ModifiablePoiLayer(MapLayerMetadata layerMetadata, IFileInputLocator inputLocator, IDeserializer<RStarTree<IMapObject>> deserializer, ITaskScheduler scheduler, IStaticDataWriter<RStarTree<IMapObject>> serializer, IStaticDataWriter<GameShared.Map.MapLayerMetadata> metadataSerializer) : base(layerMetadata, inputLocator, deserializer, scheduler)
        {
            m_serializer = serializer;
            m_metadataSerializer = metadataSerializer;
        }

        public IPromise DeferredAdd(IMapObject obj)
        {
            // The change is applied inside the deferred work, so callers wait on the returned
            // promise before relying on it.
            return Deferred.Start(() =>
            {
                Pois.Add(obj);
            });
        }

        public IPromise DeferredRemove(IMapObject obj)
        {
            return Deferred.Start(() =>
            {
                Pois.Remove(obj);
            });
        }

        public void WriteStaticData()
        {
            // Pois is replaced by a new tree built from the current one before it is written, and
            // the metadata is written before the tree.
            Pois = new RStarTree<IMapObject>(Pois);
            m_metadataSerializer.WriteStaticData(m_metadata);
            m_serializer.WriteStaticData(Pois);
            new SeatOfPowerTranslatedTablePassthrough(this);
        }
    }
}
