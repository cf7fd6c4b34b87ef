/*
 * Holds state shared by the camera controls: the active camera, the input handler, the bounds used
 * to clamp panning, and a restore flag.
 */
using System;
using UnityEngine;

namespace GameClient {
	[Serializable]
	public class CameraControlData {
        public bool RestoreOnEnable;

        public Rect SceneBounds = new Rect(0, 0, 1, 1);

		[HideInInspector]
        public Camera ActiveCamera;

		[HideInInspector]
        public ICameraInputHandler InputHandler;
    }
}
