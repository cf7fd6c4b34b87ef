using System.Collections.Generic;
using GameClient;
using GameShared.Map;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient
{
    public static class CameraDirectorUtils
    {
        /// <summary>
        /// Horizontal plane at y = 0 that screen and viewport rays are projected onto.
        /// </summary>
        public static readonly Plane GroundPlane = new Plane(Vector3.up, Vector3.zero);

        public static Vector3 ProjectScreenToWorldPoint(Camera camera, Vector3 screenPoint)
        {
            Ray ray = camera.ScreenPointToRay(screenPoint);
            float enter;
            // When the ray misses the plane or points away from it, enter is zero or negative, and
            // the point returned lies at or behind the ray origin.
            GroundPlane.Raycast(ray, out enter);
            return ray.GetPoint(enter);
        }
        public static Vector3 ProjectViewportToWorldPoint(Camera camera, Vector3 viewportPoint)
        {
            Ray ray = camera.ViewportPointToRay(viewportPoint);
            float enter;
            GroundPlane.Raycast(ray, out enter);
            return ray.GetPoint(enter);
        }
        
        /// <summary>
        /// The pointer counts as over UI only when the topmost raycast hit sits on one of these
        /// layers.
        /// </summary>
        private static readonly LayerMask ignoreOnMask = LayerMask.GetMask(new string[] { "UI", "CityUI" });
        private static readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
        private static PointerEventData pointerEventData =  null;

        private static int lastFramePointerOverUIRequested = 0;
        private static bool lastPointerOverUI;
        /// <summary>
        /// The answer is cached per frame, so a second call in the same frame returns the first
        /// result even for another position.
        /// </summary>
        public static bool IsPointerOverUI(Vector3 pointerPosition)
        {
            if (Time.frameCount == lastFramePointerOverUIRequested)
            {
                return lastPointerOverUI;
            }
            lastPointerOverUI = false;
            lastFramePointerOverUIRequested = Time.frameCount;

            if (EventSystem.current == null)
            {
                throw new System.NullReferenceException("Attempting to check if pointer is over ui, but Event System not found.");
            }

            if (pointerEventData == null)
            {
                pointerEventData = new PointerEventData(EventSystem.current);
            }
            pointerEventData.Reset();
            pointerEventData.position = pointerPosition;
            //Other than eventData.position, eventData members are not accessed by Raycaster implementations and can be safely modified between calls.
            raycastResults.Clear();
            EventSystem.current.RaycastAll(pointerEventData, raycastResults);
            //Don't change raycastResults afterwards!
            if (raycastResults.Count > 0)
            {
                // Example: layer 5 gives 1 << 5 = 32, which is then tested against the mask bits.
                int layerValue = 1 << raycastResults[0].gameObject.layer;
                if ((layerValue & (int)ignoreOnMask) != 0)
                {
                    lastPointerOverUI = true;
                }
            }
            return lastPointerOverUI;
        }
		
		public static MapCoord ScreenPtToMapCoord(Camera camera, Vector3 screenPoint)
		{
			MapCoord result = new MapCoord();

			// intended for 3rd person top down camera. for now it is hard coded to the ground plane. if you need
			// a better aproximation this will need to change to a raycast that can intersect with the terrain the player sees
			Vector3 pt = CameraDirectorUtils.ProjectScreenToWorldPoint(camera, screenPoint);
			// The world x and z become the map coordinates, and height is dropped.
			result = new MapCoord(pt.x, pt.z);

			return result;
		}

    }
}
