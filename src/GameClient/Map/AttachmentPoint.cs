/*
 * Provides a world-space point equal to the transform position plus a serialized offset. It
 * notifies listeners when the transform moves and draws the point as a small sphere in the editor
 * while the object is selected.
 */
namespace GameClient.Map
{
    using Turbine.Unity;
    using UnityEngine;

    public class AttachmentPoint : NotificationMonoBehaviour, IAttachmentPoint
    {
        [SerializeField] private Vector3 attachmentPoint = Vector3.zero;
        /// <summary>
        /// Last position seen by Update; because it starts at zero, an object that starts at the
        /// origin raises no change until it moves.
        /// </summary>
        private Vector3 oldPosition = Vector3.zero;

        protected virtual Color GizmoColor
        {
            get { return Color.red; }
        }

        #region IAttachmentPoint Implementation
        ////////////////////////////////////////////////

        public Vector3 Position
        {
            get
            {
                return this.transform.position + this.attachmentPoint;
            }
        }

        #endregion

        public void OnDrawGizmosSelected()
        {
            Gizmos.color = this.GizmoColor;
            Gizmos.DrawSphere(this.Position, 0.1f);
        }

        // Update is called once per frame
        void Update()
        {
            if (this.transform.position != this.oldPosition)
            {
                this.oldPosition = this.transform.position;
                // Only transform movement is detected; editing the serialized offset does not
                // raise this notification.
                this.RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// Exists to work around the fact that unity does not expose gizmos in the inspector
        /// </summary>
        public virtual string GetGizmoColorString()
        {
            return GizmoColor.ToString();
        }
    }
}
