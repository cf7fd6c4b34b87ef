/*
 * Desktop camera input: the left mouse button is the pointer, the mouse position is always the
 * focus, the scroll wheel gives zoom, and WASD gives a constant pan velocity. Every member reads
 * Unity's Input directly, so each value reflects only the current frame.
 */
using UnityEngine;

using Turbine.Bindings;

namespace GameClient {
	public class CameraMouseAndKeyboardInputHandler : ICameraInputHandler {

		private const string MouseWheelString = "Mouse ScrollWheel";
		
		/// <summary>
		/// One scroll notch (y = 1) yields a zoom speed of 10.
		/// </summary>
		private static readonly float MouseAxisCoeficient = 10f;
        private static readonly float KeyboardScrollFactor = .2f;
		
		public CameraMouseAndKeyboardInputHandler() {
			
		}
		
		/// <summary>
		/// W/S move along z and A/D along x, and opposite keys cancel out; W with D gives (0.2, 0,
		/// 0.2).
		/// </summary>
		public Vector3 GetConstantVelocity() {
            Vector3 constantVelocity;
            
            constantVelocity = new Vector3();
            if (Input.GetKey(KeyCode.W))
            {
                constantVelocity.z += KeyboardScrollFactor;
            }

            if (Input.GetKey(KeyCode.S))
            {
                constantVelocity.z -= KeyboardScrollFactor;
            }

            if (Input.GetKey(KeyCode.A))
            {
                constantVelocity.x -= KeyboardScrollFactor;
            }

            if (Input.GetKey(KeyCode.D))
            {
                constantVelocity.x += KeyboardScrollFactor;
            }

            return constantVelocity;
		}
		
		public bool GetPointerDown {
			get {
				return Input.GetMouseButtonDown(0);
			}
		}

		public bool GetPointerUp {
			get {
				return Input.GetMouseButtonUp(0);
			}
		}

		public bool GetPointerHeld {
			get {
				return Input.GetMouseButton(0);
			}
		}

		public bool GetPointerMoving {
			
			get {
                // While the button is held, any mouse-axis change counts as moving. Otherwise,
                // pressing any pan key counts as moving.
                if (GetPointerHeld) {
                    return Mathf.Abs(Input.GetAxis("Mouse X")) > Mathf.Epsilon || Mathf.Abs(Input.GetAxis("Mouse Y")) > Mathf.Epsilon;
                }
                else
                {
                    return GetConstantVelocity().sqrMagnitude > Mathf.Epsilon;
                }
			}
		}

		public int NumberOfPointers
        {
			get {
				var counter = 0;
				// Counts only the left and right buttons, so the result is 0 to 2.
				for (var i = 0; i < 2; i++) {
					if (Input.GetMouseButton(i)) {
                        counter++;
                    }
                }

                return counter;
            }
        }

		public bool HasFocusPosition {
			get {
                return true;
			}
		}

		public Vector3 FocusPosition {
			get {
				return Input.mousePosition;
			}
		}

		public float ZoomSpeed {
            get {
                return Input.mouseScrollDelta.y * MouseAxisCoeficient;
            }
		}
	}
}
