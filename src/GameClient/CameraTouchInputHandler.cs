/*
 * Touch camera input: the finger with id 0 is the pointer, and a second finger with id 1 moves the
 * focus to the midpoint and drives pinch zoom. Every query scans the current frame's touches for
 * the finger id, so results hold only for that frame. There is no constant pan velocity.
 */
using UnityEngine;

namespace GameClient {
    public class CameraTouchInputHandler : ICameraInputHandler {

        /// <summary>
        /// Matched against Touch.fingerId, not against the touch's index in the list.
        /// </summary>
        public const int FINGER_ID = 0;

        public bool GetPointerHeld {
            get {
                return FingerIdExists(FINGER_ID);
            }
        }

        public bool GetPointerDown {
            get {
                Touch touch;
                return TryGetTouchByFingerid(FINGER_ID, out touch) && touch.phase == TouchPhase.Began;
            }
        }

        public bool GetPointerUp {
            get {
                Touch touch;
                // Only Ended counts as up; a Canceled touch does not.
                return TryGetTouchByFingerid(FINGER_ID, out touch) && touch.phase == TouchPhase.Ended;
            }
        }

        public bool GetPointerMoving {
            get {
                Touch touch;
                // A Stationary finger reports false even while it is held between moves.
                return TryGetTouchByFingerid(FINGER_ID, out touch) && touch.phase == TouchPhase.Moved;
            }
        }

        public int NumberOfPointers {
            get {
                // Counts every touch, not only fingers 0 and 1.
                return Input.touchCount;
            }
        }

        public bool HasFocusPosition {
            get {
                Touch touch;
                return TryGetTouchByFingerid(FINGER_ID, out touch);
            }
        }

        public Vector3 FocusPosition {
            get {
                Touch touch;
                if (!TryGetTouchByFingerid(FINGER_ID, out touch)) {
                    // Callers must check HasFocusPosition first, or this throws.
                    throw new System.InvalidOperationException("Tried to get the pointer position but there was no touch with fingerid 0!");
                }

                Touch other;
                if (TryGetTouchByFingerid(1, out other) == false) {
                    return touch.position;
                }

                // Fingers at (100, 200) and (300, 400) give a focus of (200, 300).
                var center = (touch.position + other.position) / 2f;
                return (Vector3)center;
            }
        }

        public float ZoomSpeed {
            get {
                Touch touchZero, touchOne;
                if (TryGetTouchByFingerid(0, out touchZero) &&
                    TryGetTouchByFingerid(1, out touchOne)) {
                    // Computed when at least one of the two fingers moved this frame.
                    if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved) {
                        // get positions for both touch positions
                        var touchZeroPrevPos = GetPreviousTouchPosition(touchZero);
                        var touchOnePrevPos = GetPreviousTouchPosition(touchOne);

                        // find the magnitude of the vector (the distance) between the touches
                        var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                        var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                        // find the difference in the distances between each frame
                        var deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;
                        return deltaMagnitudeDiff;
                    }
                }

                // Zero with fewer than two tracked fingers or when neither finger moved.
                return 0;
            }
        }

        public Vector3 GetConstantVelocity() {
            return Vector3.zero;
        }

        /// <summary>
        /// Default Touch handed back when no finger with the id is found.
        /// </summary>
        private static Touch emptyTouch;
        private static Vector2 GetPreviousTouchPosition(Touch t) {
            // Avoids dividing by a zero touch interval; the current position stands in for the
            // previous one.
            if (t.deltaTime < Mathf.Epsilon) {
                return t.position;
            }
            
            // Scales deltaPosition by frame time over touch time: a delta of (10, 0) over 0.032 s
            // in a 0.016 s frame steps back (5, 0).
            return t.position - t.deltaPosition * Time.deltaTime / t.deltaTime;
        }
        
        /// <summary>
        /// Returns the first touch whose fingerId matches.
        /// </summary>
        private static bool TryGetTouchByFingerid(int fingerid, out Touch touch) {
            for (int iter = 0; iter < Input.touchCount; ++iter) {
                Touch item = Input.GetTouch(iter);
                if (item.fingerId == fingerid) {
                    touch = item;
                    return true;
                }
            }

            touch = emptyTouch;
            return false;
        }

        private static bool FingerIdExists(int fingerid) {
            for (int iter = 0; iter < Input.touchCount; ++iter) {
                if (Input.GetTouch(iter).fingerId == fingerid) {
                    return true;
                }
            }

            return false;
        }
    }
}
