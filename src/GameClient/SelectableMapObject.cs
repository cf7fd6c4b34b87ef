using GameClient.Map;
using GameShared;
using GameShared.Map;
using Turbine;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient
{
    /// <summary>
    /// This is a helper class that is attached to any game object on the map
    /// that allows it to be clicked or tapped.
    /// </summary>
    public class SelectableMapObject : MonoBehaviour, IPointerClickHandler, IPointerDownHandler,IPointerEnterHandler
    {
        // Max movement distance, in inches
        private float MovementThreshold = 0.15f;
        
        /// <summary>
        /// Screen.dpi can return 0 when it is unknown; 160 dpi is then used so that clicks still
        /// count as taps.
        /// </summary>
        private void Awake()
        {
            // Scaling movement threshold with DPI
            MovementThreshold *= Screen.dpi > 0f ? Screen.dpi : 160f;
        }

        /// <summary>
        /// The teleport location is set on every tap, but a normal location selection happens only
        /// when advanced teleport mode is off.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Sometimes this gets triggered when the user drags
            // which means we need to check for the correct tap behavior
            if (!IsWithinTapThreshold(eventData))
            {
                return;
            }
            

            // Get new move destination
            Vector3 pos = transform.position;
            // Map coordinates use world x and z, and the height is dropped.
            MapCoord mapCoord = new MapCoord(pos.x, pos.z);
            var teleportModel = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();
            teleportModel.TeleportLocation = mapCoord;
            if (!teleportModel.AdvancedTeleportModeActive)
            {
                ServiceProvider.Current.GetRequiredService<MapSelectionModel>().SetLocationFromInput(mapCoord);
            }


        }

        /// <summary>
        /// Press and hover also update the teleport target, so it follows the pointer before any
        /// click arrives.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Get new move destination
            Vector3 pos = transform.position;
            MapCoord mapCoord = new MapCoord(pos.x, pos.z);
            var teleportModel = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();
            teleportModel.TeleportLocation = mapCoord;
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Get new move destination
            Vector3 pos = transform.position;
            MapCoord mapCoord = new MapCoord(pos.x, pos.z);
            var teleportModel = ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>();
            teleportModel.TeleportLocation = mapCoord;
        }

        /// <summary>
        /// The distance is in pixels, compared against the inch threshold converted with the screen
        /// DPI, e.g. 0.15 in × 160 dpi = 24 px.
        /// </summary>
        private bool IsWithinTapThreshold(PointerEventData eventData)
        {
            return Vector2.Distance(eventData.pressPosition, eventData.position) < MovementThreshold;
        }
    }
}
