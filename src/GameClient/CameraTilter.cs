/*
 * Tilts this transform about x in step with zoom, falling back to the active game camera's zoom
 * control when none is assigned.
 */
using UnityEngine;
using Turbine.Bindings;
using Turbine.Diagnostics;


namespace GameClient {
	public class CameraTilter : MonoBehaviour {
		
		public CameraZoomControl zoomControl;
	
		public Vector2 m_TiltBoundary;
		public float m_TopDeadZone;

        // Use this for initialization
        private void Start () {
            if (zoomControl == null) {
                zoomControl = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().ZoomControl;
            }
        }
	
		// Update is called once per frame
		void Update () {
			// Zoom is mapped so MinFreeZoom gives 0 and MaxFreeZoom minus m_TopDeadZone gives 1.
			// With min 10, max 50 and dead zone 10, a zoom of 25 gives 0.5. Mathf.Lerp clamps, so
			// the tilt holds at m_TiltBoundary.y inside the dead zone.
			var interp = ((zoomControl.CurrentZoom - zoomControl.MinFreeZoom) / (zoomControl.MaxFreeZoom - m_TopDeadZone - zoomControl.MinFreeZoom));
			transform.localEulerAngles = new Vector3(Mathf.Lerp(m_TiltBoundary.x, m_TiltBoundary.y, interp), 0f, 0f);
		}
	}
}
