/*
 * Concrete camera director. After base initialization it caches optional camera controls from its
 * GameObject and exposes the shared input handler. Camera input is locked while any named reason
 * is held: LockCameraControl adds or removes a reason, then enables the translation, zoom and edge
 * controls only when no reasons remain. It also draws the scene bounds as a gizmo and passes UI
 * visibility requests to ToggleUIElementsAction.
 */
using System;
using System.Collections.Generic;

using GameClient;
using GameShared;
using UnityEngine;

namespace GameClient
{
    public class GameCameraDirector : AbstractCameraDirector
    {
        public CameraTranslationControl TranslationControl { get; private set; }
        public CameraZoomControl ZoomControl { get; private set; }
        public CameraAnimationControl AnimationControl { get; private set; }
        public CameraEdgeControl EdgeControl { get; private set; }
        public CameraShakeControl ShakeControl { get; private set; }
        public ICameraInputHandler InputHandler
        {
            get { return this.controlData.InputHandler; }
        }

        /// <summary>
        /// Because this is a set, locking twice with the same reason needs only one unlock. After
        /// locking "a" and "b" and then unlocking "a", input stays locked.
        /// </summary>
        private HashSet<string> inputBlockers = new HashSet<string>();
        public Action<bool> ToggleUIElementsAction;
        public bool IsLocked
        {
            get { return this.inputBlockers.Count > 0; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Any of these can be null when the component is absent; LockCameraControl checks for
            // that. The animation and shake controls are never changed by locks.
            this.TranslationControl = this.GetComponent<CameraTranslationControl>();
            this.ZoomControl = this.GetComponent<CameraZoomControl>();
            this.AnimationControl = this.GetComponent<CameraAnimationControl>();
            this.EdgeControl = this.GetComponent<CameraEdgeControl>();
            this.ShakeControl = this.GetComponent<CameraShakeControl>();
        }

        public void LockCameraControl(string lockReason, bool isLocked)
        {
            if (isLocked)
            {
                this.inputBlockers.Add(lockReason);
            }
            else
            {
                // Removing a reason that is not held changes nothing; the current state is simply
                // applied again.
                this.inputBlockers.Remove(lockReason);
            }

            if (this.TranslationControl != null)
                this.TranslationControl.enabled = !this.IsLocked;
            if (this.ZoomControl != null)
                this.ZoomControl.enabled = !this.IsLocked;
            if (this.EdgeControl != null)
                this.EdgeControl.enabled = !this.IsLocked;
        }

        void OnDrawGizmos()
        {
            // The bounds Rect's x and y map to world x and z on the ground plane at height 0.
            Vector3 bl = new Vector3(this.controlData.SceneBounds.xMin, 0, this.controlData.SceneBounds.yMin);
            Vector3 br = new Vector3(this.controlData.SceneBounds.xMax, 0, this.controlData.SceneBounds.yMin);
            Vector3 tl = new Vector3(this.controlData.SceneBounds.xMin, 0, this.controlData.SceneBounds.yMax);
            Vector3 tr = new Vector3(this.controlData.SceneBounds.xMax, 0, this.controlData.SceneBounds.yMax);

            Gizmos.DrawLine(bl, br);
            Gizmos.DrawLine(br, tr);
            Gizmos.DrawLine(tr, tl);
            Gizmos.DrawLine(tl, bl);
        }

        /// <summary>
        /// Toggles the visibility of ui elements.
        /// </summary>
        /// <param name="visible">If set to <c>false</c> the UI elements will be hidden.</param>
        public void ToggleUIElements(bool visible)
        {
            // Does nothing when no action is assigned.
            if (this.ToggleUIElementsAction != null)
                this.ToggleUIElementsAction(visible);
        }
    }
}
