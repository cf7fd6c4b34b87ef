/*
 * Turns a SystemEvent into a message-center entry by copying its id, creation time, title and
 * message text in UpdateMessage.
 */
using GameShared;

namespace GameClient
{
    public class SystemMessage : Message<SystemEvent>
    {
        public SystemMessage(SystemEvent e)
            : base(e)
        {
        }

        public override PanelType PanelType
        {
            get { return PanelType.MessageSystemNotice; }
        }

        /// <summary>
        /// UpdateMessage never sets Title; the event's title goes to Subject instead.
        /// </summary>
        public string Title { get; set; }

        public string Message { get; set; }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Created;
            Subject = EventData.Title;            
            Message = EventData.Message;
        }
    }
}
