using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// This attachment point class is used for fire vfx attachment points on buildings.
    /// </summary>
    [DisallowMultipleComponent]
    public class FireVfxAttachmentPoint : AttachmentPoint
    {

        /// <summary>
        /// The color name used when drawing the gizmo, so fire points stand out from other
        /// attachment points.
        /// </summary>
        public override string GetGizmoColorString()
        {
            return "Red";
        }

    }
}
