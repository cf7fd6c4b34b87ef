using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Pointer and zoom input for the camera controls, from touch or from mouse and keyboard.
    /// </summary>
    public interface ICameraInputHandler
    {
        bool GetPointerDown { get; }

        bool GetPointerUp { get; }

        bool GetPointerHeld { get; }

        bool GetPointerMoving { get; }

        int NumberOfPointers { get; }

        bool HasFocusPosition { get; }

        Vector3 FocusPosition { get; }

        float ZoomSpeed { get; }

        Vector3 GetConstantVelocity();
    }
}
