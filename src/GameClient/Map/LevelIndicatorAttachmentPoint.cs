/*
 * Marks the spot on a map object's visual where level indicators attach; in the editor its gizmo
 * is drawn in red, and the colour is also reported by name.
 */
using UnityEngine;
using GameClient;
using Turbine;
using Turbine.Unity;
using GameClient.Map;
using Turbine.Bindings;
using GameShared;
using Turbine.Logging;
using GameShared.Player;
using GameShared.Map;
using GameClient.SeatsOfPower;
using GameClient.Allegiance;
using UnityEngine.UI;

namespace GameClient.Map
{
    public class LevelIndicatorAttachmentPoint : AttachmentPoint
    {
        public LevelIndicatorAttachmentPoint()
        {
        }
        protected override Color GizmoColor { get { return Color.red; } }
        public override string GetGizmoColorString()
        {
            return "Red";
        }
    }
}
