using System;
using GameShared;

namespace GameClient
{
    /// <summary>
    /// Report that one of the local player's marches finished gathering at a resource node; it
    /// opens the gather report panel.
    /// </summary>
    public class GatherMessage : Message<GatherEvent>
    {
        public GatherMessage(GatherEvent eventData)
            : base(eventData)
        {
        }

        public override PanelType PanelType
        {
            get
            {
                return PanelType.MessageGather;
            }
        }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;
            Subject = LocalizationService.Current.Get("MARCHES_GATHERING", true);

            // The preview names the node and its level, as the report panel does.
            string nodeType = string.Empty;
            ResourceClientData resourceClientData;
            if (StaticDataProvider.Get<ResourcesClientDataTable>().TryGet(EventData.GatherNode.NodeType, out resourceClientData))
            {
                nodeType = LocalizationService.Current.Get(resourceClientData.FriendlyName);
            }
            Preview = String.Format("{0} {1}{2}", nodeType, LocalizationService.Current.Get("LEVEL_SHORTENED"), EventData.GatherNode.NodeLevel);
        }
    }
}
