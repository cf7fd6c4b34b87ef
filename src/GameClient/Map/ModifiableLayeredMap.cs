/*
 * Implements IModifiableLayeredMap with no layers: every layer lookup returns null or false, the
 * layer-type list is an empty set, the extents are a zero-size rectangle at the origin, and
 * writing static data does nothing.
 */
using System.Collections.Generic;
using Ionic.Zip;
using GameShared.MapGeneration;
using GameShared.Map;

namespace GameClient.Map
{
    public class ModifiableLayeredMap : IModifiableLayeredMap
    {
        public IModifiableMapLayer GetModifiableLayer(MapLayerType type)
        {
            return null;
        }

        public void WriteStaticData()
        {                     
        }                

        public MapRect Extents
        {
            get
            {
                return new MapRect(0f, 0f, 0f, 0f);
            }
        }

        public IMapLayer GetLayer(MapLayerType type)
        {
            return null;
        }

        public bool TryGetLayer(MapLayerType type, out IMapLayer layer)
        {
            layer = null;
            return false;
        }

        public IEnumerable<MapLayerType> GetLayerTypes()
        {
            return new HashSet<MapLayerType>();
        }
    }
}
