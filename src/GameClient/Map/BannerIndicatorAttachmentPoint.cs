/*
 * Attachment point for banner indicators, drawn with a blue gizmo and reporting "Blue" as its
 * gizmo color name.
 */
using UnityEngine;

namespace GameClient.Map
{
    public class BannerIndicatorAttachmentPoint : AttachmentPoint
    {
        public BannerIndicatorAttachmentPoint()
        {
        }
        
        protected override Color GizmoColor
        {
            get
            {
                return Color.blue;
            }
        }

        public override string GetGizmoColorString()
        {
            return "Blue";
        }
    }
}
