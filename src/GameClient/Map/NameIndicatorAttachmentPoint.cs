/*
 * Marks where name indicators attach; drawn with a green gizmo and reports "Green" as its color
 * name.
 */
using UnityEngine;

namespace GameClient.Map
{
    public class NameIndicatorAttachmentPoint : AttachmentPoint
    {
        protected override Color GizmoColor
        {
            get { return Color.green; }
        }

        public override string GetGizmoColorString()
        {
            return "Green";
        }
    }
}
