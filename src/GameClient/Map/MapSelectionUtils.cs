using GameClient;
using GameShared;
using GameShared.Map;
using UnityEngine;

namespace GameClient.Map
{
    public static class MapSelectionUtils
    {
        /// <summary>
        /// Uses the metadata's interactable box offset from the object's position when available,
        /// else the object's full extents.
        /// </summary>
        public static MapRect GetInteractableArea(this IMapObject mapObject)
        {
            var mapObjectData = StaticDataProvider.Get<MapObjectMetadataTable>().Get(mapObject.TypeID);
            if (mapObjectData == null)
            {
                return mapObject.Extents;
            }
            
            // Grab the relative location of the clickable area and adjust it to use world coordinates
            var clickableBox = mapObjectData.InteractableBox;
            // Box position is relative, so e.g. extents at (10,20) with box offset (1,1) gives an
            // area starting at (11,21).
            var position = mapObject.Extents.Position + clickableBox.Position;
            return new MapRect(position, clickableBox.Width, clickableBox.Height);
        }
    }
}
