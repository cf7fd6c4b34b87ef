/*
 * Holds one generated layer per layer type and exposes them together as a single map. Setting a
 * type again replaces its layer. WriteStaticData asks every stored layer to write itself. The
 * map's extents are those of the BIOME layer.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine;
using Turbine.Threading;

namespace ToolsShared.MapGeneration
{
    public class LayeredGeneratedMap : IGeneratedMap, ILayeredMap
    {
        private IDictionary<MapLayerType, IGeneratedMapLayer> m_layers = new Dictionary<MapLayerType, IGeneratedMapLayer>();

        public void SetLayer(MapLayerType type, IGeneratedMapLayer layer)
        {
            m_layers[type] = layer;
        }

        public void WriteStaticData()
        {
            foreach (IGeneratedMapLayer layer in m_layers.Values)
            {
                layer.WriteStaticData();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing type, while TryGetLayer reports a missing type
        /// through its return value.
        /// </summary>
        public IMapLayer GetLayer(MapLayerType type)
        {
            IGeneratedMapLayer outLayer;
            if (!m_layers.TryGetValue(type, out outLayer))
            {
                throw new KeyNotFoundException("Error: No layer found with type " + type);
            }
            return outLayer;
        }

        public bool TryGetLayer(MapLayerType type, out IMapLayer layer)
        {
            IGeneratedMapLayer outLayer;
            bool success = m_layers.TryGetValue(type, out outLayer);

            layer = outLayer;
            return success;
        }

        public IEnumerable<MapLayerType> GetLayerTypes()
        {
            return m_layers.Keys;
        }

        /// <summary>
        /// Reading Extents before a BIOME layer is set throws KeyNotFoundException from the
        /// dictionary indexer.
        /// </summary>
        public MapRect Extents => m_layers[MapLayerType.BIOME].Extents;
    }
}
