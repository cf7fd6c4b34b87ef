/*
 * Points an indicator's Position binding at a typed attachment-point component on the displayed
 * object, so each subclass chooses which marker it follows. Passing null clears the binding
 * source.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using GameClient.Map;
using Turbine.Bindings;
using Turbine.Logging;
using GameShared.Player;
using GameShared.Map;

namespace GameClient.Map
{
    public abstract class IndicatorView<AttachmentPointType> : IndicatorViewBase where AttachmentPointType : AttachmentPoint
    {
        protected IndicatorView()
        {
        }

        public override void BindToAttachmentPoint(GameObject visualObject)
        {
            if (Bindings != null)
            {
                var binding = Bindings.GetBinding(IndicatorViewBase.PositionProperty) as SingleSourceDataBinding;
                // If the object lacks that component, GetComponent returns null and the source is
                // cleared as well.
                binding.Source = visualObject == null ? (AttachmentPointType)null : visualObject.GetComponent<AttachmentPointType>();
            }
        }
    }
}
